/*
 * Runs a subclass's ExecuteTask as an MSBuild task; any exception is logged as an error message
 * plus a high-importance full trace, and the task returns false.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace JetBrains.dotCover.ConsoleRunner.BuildTasks
{
  public abstract class TaskBase : Task
  {
    protected abstract bool ExecuteTask();
    
    public override bool Execute()
    {
      try
      {
        return ExecuteTask();
      }
      catch (Exception ex)
      {
        Log.LogError(ex.Message);
        Log.LogMessage(MessageImportance.High, ex.ToString());

        return false;
      }
    }
  }
}
