// Namespaces that files import for types they do not use; each needs one type to exist.
namespace JetBrains.dotCover.Cli { internal static class NamespaceMarker { } }
namespace JetBrains.dotCover.Shared.Utils { internal static class NamespaceMarker { } }
namespace JetBrains.dotCover.Workspace.Diagnostics { internal static class NamespaceMarker { } }
