// Namespaces that callers import but take no type from (017 FileImportDialogSetting.cs, HLCDocument.cs).
namespace AboutWpf.Models
{
    internal static class NamespaceMarker { }
}

namespace AboutWpf.DocumentMaker
{
    internal static class NamespaceMarker { }
}
