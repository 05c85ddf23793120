/*
 * Holds the string keys that the standalone cover commands look up. Some keys differ only in
 * spelling, such as AnalyzeTargetArguments and AnalyseTargetArguments, or name the same folder
 * three ways.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  /// <summary>The keys of the parameters that every standalone cover command reads.</summary>
  internal static class ParameterNames
  {
    public const string ReturnTargetExitCode = "ReturnTargetExitCode";
    public const string InheritConsole = "InheritConsole";
    public const string AnalyzeTargetArguments = "AnalyzeTargetArguments";
    /// <summary>
    /// Spelling variant of the key above; a lookup must try both to catch either form.
    /// </summary>
    public const string AnalyseTargetArguments = "AnalyseTargetArguments";
    public const string TargetArguments = "TargetArguments";
    public const string Arguments = "Arguments";
    public const string TargetWorkingDir = "TargetWorkingDir";
    /// <summary>
    /// TargetWorkingDir, WorkingDir and WorkDir are three spellings of one folder key.
    /// </summary>
    public const string WorkingDir = "WorkingDir";
    public const string WorkDir = "WorkDir";
    /// <summary>
    /// These reuse InstanceConstants, so renaming a key there renames it here as well.
    /// </summary>
    public const string StartInstance = InstanceConstants.StartInstanceParameterName;
    public const string StartInstanceTimeout = InstanceConstants.StartInstanceTimeoutParameterName;
    public const string Instance = InstanceConstants.InstanceParameterName;
  }
}
