// Namespaces that files import for types they do not use; each needs one type to exist.
namespace JetBrains.Application.Settings { internal static class NamespaceMarker { } }
namespace JetBrains.Extension { internal static class NamespaceMarker { } }
namespace JetBrains.Util.Collections { internal static class NamespaceMarker { } }
namespace JetBrains.Util.DataStructures { internal static class NamespaceMarker { } }
namespace JetBrains.Util.Extension { internal static class NamespaceMarker { } }
namespace JetBrains.Util.Special { internal static class NamespaceMarker { } }
namespace JetBrains.Util.Util { internal static class NamespaceMarker { } }
namespace JetBrains.Metadata.Utils { internal static class NamespaceMarker { } }
