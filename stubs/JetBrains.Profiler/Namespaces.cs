// Stand-in for profiler core namespaces that the callers import but take no type from; each holds
// an internal marker so that the using directives resolve.
namespace JetBrains.Profiler.Snapshot.Interface.Bridge
{
  internal static class NamespaceMarker {}
}

namespace JetBrains.Profiler.Profile.WindowsHost.MeasureProfile
{
  internal static class NamespaceMarker {}
}

namespace JetBrains.Profiler.Factories
{
  internal static class NamespaceMarker {}
}
