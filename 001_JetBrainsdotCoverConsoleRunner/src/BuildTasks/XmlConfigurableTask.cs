/*
 * Provides build tasks that each read one XML configuration file into a typed parameter object and
 * pass it to the shared runner. The base task takes the Configuration item's FullPath metadata,
 * deserializes that file into T, trims every string through UpdateStrings, and hands the result to
 * ProcessParams. Each derived task only picks the parameter type and the runner method, and always
 * uses the singleton runner and logger.
 */
using System;
using JetBrains.dotCover.ConsoleRunner;
using JetBrains.dotCover.ConsoleRunner.Logger;
using JetBrains.dotCover.ConsoleRunner.Params;
using JetBrains.dotCover.ConsoleRunner.Runner;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace JetBrains.dotCover.ConsoleRunner.BuildTasks
{
  public abstract class XmlConfigurableTask<T> : TaskBase where T : IStringContainer
  {
    [Required]
    public ITaskItem Configuration { get; set; }

    protected override bool ExecuteTask()
    {
      if (Configuration == null)
        throw new InvalidOperationException(string.Format("Configuration must be specified."));

      T parameters;
      // FullPath metadata gives a full path even when the item was declared with a relative one.
      // If reading fails, the task returns false and the runner is never called.
      if (!ConsoleRunnerXmlUtil.ReadSource(Configuration.GetMetadata("FullPath"), out parameters, MainLogger.Instance))
        return false;

      // Trimming runs before ProcessParams, so whitespace around XML text values such as paths
      // never reaches the runner.
      parameters.UpdateStrings(TrimUtil.Trim);

      return ProcessParams(parameters);
    }

    /// <summary>
    /// Returns the task's success; each derived task returns the runner's result unchanged.
    /// </summary>
    protected abstract bool ProcessParams(T parameters);
  }

  public class Analyse : XmlConfigurableTask<AnalyseParams>
  {
    protected override bool ProcessParams(AnalyseParams parameters)
    {
      return MainRunner.Instance.Analyse(parameters, MainLogger.Instance);
    }
  }

  public class Cover : XmlConfigurableTask<CoverageParams>
  {
    protected override bool ProcessParams(CoverageParams parameters)
    {
      return MainRunner.Instance.Cover(parameters, MainLogger.Instance);
    }
  }

  public class Delete : XmlConfigurableTask<DeleteParams>
  {
    protected override bool ProcessParams(DeleteParams parameters)
    {
      return MainRunner.Instance.Delete(parameters, MainLogger.Instance);
    }
  }

  public class List : XmlConfigurableTask<ListParams>
  {
    protected override bool ProcessParams(ListParams parameters)
    {
      return MainRunner.Instance.List(parameters, MainLogger.Instance);
    }
  }

  public class Merge : XmlConfigurableTask<MergeParams>
  {
    protected override bool ProcessParams(MergeParams parameters)
    {
      return MainRunner.Instance.Merge(parameters, MainLogger.Instance);
    }
  }

  public class Report : XmlConfigurableTask<ReportParams>
  {
    protected override bool ProcessParams(ReportParams parameters)
    {
      return MainRunner.Instance.Report(parameters, MainLogger.Instance);
    }
  }
}
