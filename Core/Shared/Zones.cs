// The product's zones: marker interfaces that tell which parts of the product a component needs.
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover
{
  /// <summary>
  /// Both interfaces are empty; their meaning lies only in the type itself and its ZoneDefinition
  /// attribute.
  /// </summary>
  [ZoneDefinition] public interface IConsoleRunnerEntryPointEnvZone : IZone { }
  [ZoneDefinition] public interface IRemoteCoverageServerEntryPointEnvZone : IZone { }
}

namespace JetBrains.dotCover.Core
{
  /// <summary>
  /// Like the other zones here, it declares no members and derives directly from IZone.
  /// </summary>
  [ZoneDefinition] public interface IDotCoverCoreZone : IZone { }
}

namespace JetBrains.dotCover.Core.Workspaces
{
  [ZoneDefinition] public interface IDotCoverEmbeddedLocalWorkspaceZone : IZone { }
}

namespace JetBrains.dotCover.DataAccess
{
  [ZoneDefinition] public interface IDotCoverDataAccessZone : IZone { }
}

namespace JetBrains.dotCover.ClientCore
{
  /// <summary>
  /// Its interface is empty, so any change of meaning comes from the components that name it.
  /// </summary>
  [ZoneDefinition] public interface IDotCoverClientCoreZone : IZone { }
}

namespace JetBrains.dotCover.ClientCore.Workspaces
{
  [ZoneDefinition] public interface IDotCoverEmbeddedWorkspaceZone : IZone { }
}

namespace JetBrains.dotCover.Resources
{
  /// <summary>
  /// The last zone declared here is also an empty marker under its own namespace.
  /// </summary>
  [ZoneDefinition] public interface IDotCoverProductZone : IZone { }
}
