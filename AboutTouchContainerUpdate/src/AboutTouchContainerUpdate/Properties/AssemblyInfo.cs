using System.Runtime.CompilerServices;

// The tests point Settings at the update-server stand-in.
[assembly: InternalsVisibleTo("About.Tests")]
