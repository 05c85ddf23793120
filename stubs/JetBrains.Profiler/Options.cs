// Stand-in for the profiler core's option types (JetBrains.Profiler, .Windows.Options,
// .Windows.Argument, .Configuration.Options): the settings a coverage session passes to the core.
// Values the callers do not name are a small guess at the core's own set.
using System;

namespace JetBrains.Profiler
{
  public enum InstructionSet
  {
    Unknown,
    X86,
    X64,
    Arm64
  }

  public enum CoreConfiguration
  {
    Default,
    Release,
    Debug
  }

  public enum CoreDebug
  {
    None,
    Debug
  }
}


namespace JetBrains.Profiler.Windows.Options
{
  [Flags]
  public enum CoreLogMask
  {
    None = 0,
    Error = 1,
    Warning = 2,
    Info = 4,
    Verbose = 8
  }

  [Flags]
  public enum PdbServerLogMask
  {
    None = 0,
    Error = 1,
    Warning = 2,
    Info = 4,
    Verbose = 8
  }
}

namespace JetBrains.Profiler.Windows.Argument
{
  /// <summary>The runtime the profiled executable is started on.</summary>
  public enum ClrEngine
  {
    CLR2Or4Process,
    CoreClr
  }
}

namespace JetBrains.Profiler.Configuration.Options
{
  /// <summary>Who tells the profiler when to start and stop collecting.</summary>
  public enum ControlKind
  {
    ProfilerApiKind,
    RemoteApiEndpointKind,
    InProc
  }
}
