// Stand-in for the vendor's application platform: the component and zone attributes and marker
// interfaces that the files carry. The simple host used here wires components by hand, so these
// only need to exist.
using System;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)] public sealed class ShellComponentAttribute : Attribute { }
}

namespace JetBrains.Application.Components
{
  /// <summary>Marks a component that replaces the default implementation <typeparamref name="T"/>.</summary>
  public interface IHideImplementation<T> { }
}

namespace JetBrains.Application.Environment
{
  [AttributeUsage(AttributeTargets.Class)] public sealed class EnvironmentComponentAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ZoneActivatorAttribute : Attribute { }

  public interface IActivate<TZone> { }
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)] public sealed class ZoneMarkerAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.Interface)] public sealed class ZoneDefinitionAttribute : Attribute { }

  public interface IZone { }

  public interface IRequire<TZone> { }
}

namespace JetBrains.Application.Shell
{
  /// <summary>Applies logging keys of the command line to the logger; the simple host does it itself.</summary>
  public class ApplyCommandLineKeysToLogger
  {
    public ApplyCommandLineKeysToLogger(object commandLine) { }
  }
}
