/*
 * Reads the optional temp-directory parameter and checks at construction that a given directory
 * exists. It passes the directory to the coverage configuration when present; otherwise TempDir
 * reports the system temp path.
 */
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Profiler.Util.IO;
using JetBrains.Util;

#nullable enable

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class TempDirParameterProcessor : ICoverageConfigurationParametersProcessor
  {
    public TempDirParameterProcessor(CommandExecutionContext context, IParametersBag bag)
    {
      myTempDir = new TempDirParameter(bag, context.PathConverter);
      if (myTempDir.HasValue)
      {
        myTempDir.ValidateDirectoryExists();
      }
    }

    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      // When the parameter is absent, the configuration's temp path is left as it was.
      myTempDir.IfHasValue(path => configuration.SetTempPath(path.FullPath));
    }

    /// <summary>
    /// Falls back to TempUtil.TempPath when no value was given.
    /// </summary>
    public FileSystemPath TempDir => myTempDir.GetValueSafe(TempUtil.TempPath);

    private readonly IParameter<FileSystemPath> myTempDir;
  }
}
