// The tests reach TemporaryTagSender, TemporaryTags.Add and the search actions, which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("About.Tests")]
