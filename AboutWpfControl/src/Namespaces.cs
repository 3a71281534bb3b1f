// Namespaces that RenroVan (004) imports but takes no type from (MeishiRequestSplitter.cs, ApplicationLoader.cs,
// ApplicationsLoader.cs).
namespace AboutWpfControl.Util
{
    internal static class NamespaceMarker { }
}

namespace AboutWpfControl.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace AboutWpfControl.Extensions
{
    internal static class NamespaceMarker { }
}

namespace AboutWpfControl.Workers.Module
{
    internal static class NamespaceMarker { }
}
