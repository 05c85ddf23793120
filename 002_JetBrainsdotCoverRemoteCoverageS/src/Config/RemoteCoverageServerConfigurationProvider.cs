/*
 * Reads the server settings once, in the constructor, and exposes them as read-only properties
 * afterwards. Each setting is looked up by name, first among the command-line keys, then in the
 * application config file's appSettings, and otherwise falls back to a built-in default. Integer
 * settings go through int.Parse, so a non-numeric value makes construction throw. Paths, including
 * the default storage folder, are resolved against the directory of the executing assembly, not
 * the current directory.
 */
using System;
using System.Configuration;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Backend;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Config
{
  [ShellComponent]
  internal class RemoteCoverageServerConfigurationProvider : IServerConfigurationProvider
  {
    private const string PortNumberParameterName = "PortNumber";
    private const string PathToFileStoragesParameterName = "PathToFileStorages";
    private const string WorkspaceHostsPoolSizeParameterName = "WorkspaceHostsPoolSize";
    private const string WorkspaceHostInitializationTimeoutParameterName = "WorkspaceHostInitializationTimeout";
    private const string WorkspaceHostWaitTimeoutParameterName = "WorkspaceHostWaitTimeout";
    private const string InitialTimeoutAfterFailedWorkspaceHostStartParameterName = "InitialTimeoutAfterFailedWorkspaceHostStart";
    private const string MaxTimeoutAfterFailedWorkspaceHostStartParameterName = "MaxTimeoutAfterFailedWorkspaceHostStart";
    private const string AllowedFileStorageInactivityPeriodParameterName = "AllowedFileStorageInactivityPeriod";

    /// <summary>
    /// Time values here are milliseconds, except the inactivity period, which is in whole hours.
    /// </summary>
    private const int DefaultPortNumber = 9081;
    private const int DefaultWorkspaceHostsPoolSize = 3;
    private const int DefaultWorkspaceHostInitializationTimeout = 30000; // 30 seconds.
    private const int DefaultWorkspaceHostWaitTimeout = 5000;            // 5 seconds.
    private const int DefaultInitialTimeoutAfterFailedWorkspaceHostStart = 5000; // 5 seconds.
    private const int DefaultMaxTimeoutAfterFailedWorkspaceHostStart = 300000; // 5 minutes.
    private const int DefaultAllowedFileStorageInactivityPeriod = 1;                     // One hour.
    private const string DefaultFileStoragesRootFolder = @"./RemoteStorages";

    private readonly ICommandLine myCommandLine;
    private readonly FileSystemPath myExecutingAssemblyDirectory;


    public RemoteCoverageServerConfigurationProvider([NotNull] ICommandLine commandLine)
    {
      if (commandLine == null)
      {
        throw new ArgumentNullException("commandLine");
      }

      myCommandLine = commandLine;
      // The base for relative paths, so results do not depend on the working directory the process
      // started in.
      myExecutingAssemblyDirectory = FileSystemPath.Parse(Assembly.GetExecutingAssembly().Location).Directory;
      // Must run after the command line and base directory are assigned, because every lookup uses
      // them.
      InitializeConfiguration();
    }


    /// <summary>
    /// Each setting is read independently, so the order of these assignments does not matter.
    /// </summary>
    private void InitializeConfiguration()
    {
      PortNumber = GetIntParameterValue(PortNumberParameterName, DefaultPortNumber);
      WorkspaceHostsPoolSize = GetIntParameterValue(WorkspaceHostsPoolSizeParameterName, DefaultWorkspaceHostsPoolSize);
      WorkspaceHostInitializationTimeout = GetIntParameterValue(WorkspaceHostInitializationTimeoutParameterName, DefaultWorkspaceHostInitializationTimeout);
      WorkspaceHostWaitTimeout = GetIntParameterValue(WorkspaceHostWaitTimeoutParameterName, DefaultWorkspaceHostWaitTimeout);
      InitialTimeoutAfterFailedWorkspaceHostStart = GetIntParameterValue(InitialTimeoutAfterFailedWorkspaceHostStartParameterName, DefaultInitialTimeoutAfterFailedWorkspaceHostStart);
      MaxTimeoutAfterFailedWorkspaceHostStart = GetIntParameterValue(MaxTimeoutAfterFailedWorkspaceHostStartParameterName, DefaultMaxTimeoutAfterFailedWorkspaceHostStart);
      // The configured number is hours, so a value of "2" becomes a two-hour TimeSpan.
      AllowedFileStorageInactivityPeriod = TimeSpan.FromHours(GetIntParameterValue(AllowedFileStorageInactivityPeriodParameterName, DefaultAllowedFileStorageInactivityPeriod));

      // The default resolves to RemoteStorages inside the assembly's directory.
      PathToFileStorages = GetPathParameterValue(PathToFileStoragesParameterName, FileSystemPath.ParseRelativelyTo(DefaultFileStoragesRootFolder, myExecutingAssemblyDirectory));
    }


    private int GetIntParameterValue(string parameterName, int defaultValue)
    {
      string parameterValue;
      if (!TryGetStringParameterValue(parameterName, out parameterValue))
      {
        return defaultValue;
      }

      return int.Parse(parameterValue);
    }


    private FileSystemPath GetPathParameterValue(string parameterName, FileSystemPath defaultValue)
    {
      string parameterValue;
      if (!TryGetStringParameterValue(parameterName, out parameterValue))
      {
        return defaultValue;
      }

      // A relative value uses the same base as the default, the assembly directory.
      return FileSystemPath.ParseRelativelyTo(parameterValue, myExecutingAssemblyDirectory);
    }


    private bool TryGetStringParameterValue(string parameterName, out string value)
    {
      value = null;
      // A key present on the command line wins over appSettings. Presence alone decides, and the
      // value is whatever TryGetKeyValue returns for it.
      if (myCommandLine.IsKeyDefined(parameterName))
      {
        value = myCommandLine.TryGetKeyValue(parameterName);
        return true;
      }

      // AppSettings gives null for a missing key, so only a missing entry falls through to the
      // default.
      if (ConfigurationManager.AppSettings[parameterName] != null)
      {
        value = ConfigurationManager.AppSettings[parameterName];
        return true;
      }

      return false;
    }


    #region IServerConfigurationProvider members

    /// <summary>
    /// Only InitializeConfiguration assigns these, so they stay fixed after construction.
    /// </summary>
    public int PortNumber { get; private set; }
    public FileSystemPath PathToFileStorages { get; private set; }
    public int WorkspaceHostsPoolSize { get; private set; }
    public int WorkspaceHostInitializationTimeout { get; private set; }
    public int WorkspaceHostWaitTimeout { get; private set; }
    public int InitialTimeoutAfterFailedWorkspaceHostStart { get; private set; }
    public int MaxTimeoutAfterFailedWorkspaceHostStart { get; private set; }
    public TimeSpan AllowedFileStorageInactivityPeriod { get; private set; }

    #endregion
  }
}
