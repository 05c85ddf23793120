/*
 * Runs the command-line coverage operations and reports each outcome as a bool, logging the reason
 * for any false. Cover and Analyse launch the target executable under the profiler through
 * DoCover. Merge, Report, List and Delete start from result XML files, which ReadIndexFiles turns
 * into a list of snapshot index file paths. GetFileNames expands one index file path into the
 * snapshot's files on disk, and DoMerge, DoReport and DoDelete act on those snapshots. The
 * launcher, snapshot, model and report components are looked up through Shell.Instance, so these
 * operations rely on a shell already running. Only a null parameters object throws.
 */
namespace JetBrains.dotCover.ConsoleRunner.Runner
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net.Sockets;
  using System.Xml;
  using JetBrains.Annotations;
  using JetBrains.Application;
  using JetBrains.Application.Progress;
  using JetBrains.ComponentModel;
  using JetBrains.dotCover.ConsoleRunner.Logger;
  using JetBrains.dotCover.ConsoleRunner.Params;
  using JetBrains.dotCover.CoverageModel;
  using JetBrains.dotCover.CoverageModel.Comparers;
  using JetBrains.dotCover.LaunchingServices;
  using JetBrains.dotCover.Reporting;
  using JetBrains.Profiler.Host;
  using JetBrains.Profiler.Host.Argument;
  using JetBrains.Profiler.Host.Bridge;
  using JetBrains.Profiler.Host.Info;
  using JetBrains.Profiler.Host.Options;
  using JetBrains.Profiler.Host.Socket.Local;
  using JetBrains.Profiler.Snapshot.Coverage.Interface;
  using JetBrains.Profiler.Snapshot.Interface.Storage;
  using JetBrains.Profiler.Util.IO;
  using JetBrains.Util;

  /// <summary>
  /// The runner is responsible for coverage.
  /// </summary>
  public class MainRunner : IRunner
  {
    /// <summary>
    /// The singleton instance of the <see cref="MainRunner"/> class.
    /// </summary>
    public static readonly IRunner Instance = new MainRunner();

    /// <summary>
    /// Initializes a new instance of the <see cref="MainRunner"/> class.
    /// </summary>
    private MainRunner()
    {
    }

    /// <summary>
    /// Runs the executable, gathers coverage, saves coverage snapshot.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool Cover([NotNull] CoverageParams parameters, [CanBeNull] ILogger logger)
    {
      // A null parameters object throws; every other problem is logged and returned as false.
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      // With the no-op logger in place, the private helpers, which require a logger, can call it
      // without null checks.
      if (logger == null)
        logger = DummyLogger.Instance;

      IEnumerable<IStorageDescriptor> snapshotDescriptors;
      // DoCover checks the parameters and fills in defaults on this same object before launching,
      // and it has already logged any failure.
      if (!DoCover(parameters, logger, out snapshotDescriptors))
        return false;

      var indexFiles = new List<string>();
      // Only file-system descriptors carry an index file path, so any other kind of descriptor is
      // skipped. If none remain, the result lists no index files.
      foreach (FileSystemStorageDescriptor fileSystemStorageDescriptor in
        snapshotDescriptors.OfType<FileSystemStorageDescriptor>())
        indexFiles.Add(fileSystemStorageDescriptor.IndexFile);

      // The output file records the snapshot index paths, so it can later be given as the source
      // of Merge, Report, List or Delete.
      var result = new CoverageResult {IndexFiles = indexFiles.ToArray()};
      return ConsoleRunnerXmlUtil.WriteResult(parameters.Output, result, logger);
    }

    /// <summary>
    /// Merges coverage snapshots specified.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool Merge([NotNull] MergeParams parameters, [CanBeNull] ILogger logger)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (logger == null)
        logger = DummyLogger.Instance;

      // An empty TempDir makes DoMerge use the default temporary location instead of a chosen
      // directory.
      if (parameters.TempDir == null)
        parameters.TempDir = string.Empty;

      // Source is an array of result files, and each one may list several index files.
      if ((parameters.Source == null) || (parameters.Source.Length == 0))
      {
        logger.LogError(ErrorKind.SourceNotSpecified, "Source wasn't specified");
        return false;
      }

      if (string.IsNullOrEmpty(parameters.Output))
      {
        logger.LogError(ErrorKind.OutputNotSpecified, "Output wasn't specified");
        return false;
      }

      IEnumerable<string> indexFileNames;
      // Reading stops at the first source file that can't be read, and the whole merge then fails.
      if (!ReadIndexFiles(parameters.Source, out indexFileNames, logger))
        return false;

      // A source that reads fine but lists no index files is treated as an error, because there
      // would be nothing to merge.
      if (indexFileNames.Count() == 0)
      {
        logger.LogError(ErrorKind.SnapshotListIsEmpty, "Snapshot list is empty");
        return false;
      }

      // Select is deferred, so a new set of descriptor objects is built each time DoMerge
      // enumerates the sequence (once for Count and once for Merge).
      IEnumerable<IStorageDescriptor> sourceDescriptors = indexFileNames.Select(
        x => new FileSystemStorageDescriptor(x));

      IStorageDescriptor resultingDescriptor;
      if (!DoMerge(sourceDescriptors, parameters.TempDir, logger, out resultingDescriptor))
        return false;

      // This cast holds because DoMerge returns true only after it assigns a
      // FileSystemStorageDescriptor.
      var result = new CoverageResult
        {
          IndexFiles = new[] {((FileSystemStorageDescriptor) resultingDescriptor).IndexFile}
        };
      return ConsoleRunnerXmlUtil.WriteResult(parameters.Output, result, logger);
    }

    /// <summary>
    /// Generates report from coverage snapshot specified.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool Report(ReportParams parameters, ILogger logger)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (logger == null)
        logger = DummyLogger.Instance;

      // Report takes a single result file as its source, unlike Merge, List and Delete, which take
      // an array.
      if (string.IsNullOrEmpty(parameters.Source))
      {
        logger.LogError(ErrorKind.SourceNotSpecified, "Source wasn't specified");
        return false;
      }

      if (string.IsNullOrEmpty(parameters.Output))
      {
        logger.LogError(ErrorKind.OutputNotSpecified, "Output wasn't specified");
        return false;
      }

      IEnumerable<string> indexFileNames;
      if (!ReadIndexFiles(new[] {parameters.Source}, out indexFileNames, logger))
        return false;

      if (indexFileNames.Count() == 0)
      {
        logger.LogError(ErrorKind.SnapshotListIsEmpty, "Snapshot list is empty");
        return false;
      }

      // Only the first index file is used. For example, a source listing a.idx and b.idx produces
      // a report of a.idx alone.
      return DoReport(new FileSystemStorageDescriptor(indexFileNames.First()), parameters.Output, parameters.IncludeStatementInfo, logger);
    }

    /// <summary>
    /// Creates list of snapshot files.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool List(ListParams parameters, ILogger logger)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (logger == null)
        logger = DummyLogger.Instance;

      // List needs both a source and an output file, because the file names are written to a text
      // file.
      if ((parameters.Source == null) || (parameters.Source.Length == 0))
      {
        logger.LogError(ErrorKind.SourceNotSpecified, "Source wasn't specified");
        return false;
      }

      if (string.IsNullOrEmpty(parameters.Output))
      {
        logger.LogError(ErrorKind.OutputNotSpecified, "Output wasn't specified");
        return false;
      }

      IEnumerable<string> indexFileNames;
      // This yields the index file paths, not the snapshot files themselves; each path is expanded
      // below.
      if (!ReadIndexFiles(parameters.Source, out indexFileNames, logger))
        return false;

      try
      {
        // StreamWriter creates or overwrites the output file, with one path per line.
        using (var sw = new StreamWriter(parameters.Output))
        {
          // Each index file is expanded to every file beside it whose name begins with the index
          // name and a dot. If a directory is missing, Directory.GetFiles throws, and the catch
          // below reports this as ListFailed.
          foreach (string fileName in from indexFile in indexFileNames
                                      from fileName in GetFileNames(indexFile)
                                      select fileName)
            sw.WriteLine(fileName);
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any I/O failure, whether opening the output or listing the snapshot directories, ends up
        // here as a single logged error.
        logger.LogError(ErrorKind.ListFailed, "Failed to create list of files. " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Deletes snapshots.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool Delete(DeleteParams parameters, ILogger logger)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (logger == null)
        logger = DummyLogger.Instance;

      // Delete needs no output file, so only the source is checked.
      if ((parameters.Source == null) || (parameters.Source.Length == 0))
      {
        logger.LogError(ErrorKind.SourceNotSpecified, "Source wasn't specified");
        return false;
      }

      IEnumerable<string> indexFiles;
      if (!ReadIndexFiles(parameters.Source, out indexFiles, logger))
        return false;

      // The same index paths that List would print are expanded and deleted.
      return DoDelete(indexFiles, logger);
    }

    /// <summary>
    /// Does coverage, creates coverage report, deletes snapshots.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The completion status.</returns>
    public bool Analyse(AnalyseParams parameters, ILogger logger)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (logger == null)
        logger = DummyLogger.Instance;

      IEnumerable<IStorageDescriptor> snapshotDescriptors;
      // AnalyseParams goes through the same validation and defaulting in DoCover as Cover does.
      if (!DoCover(parameters, logger, out snapshotDescriptors))
        return false;

      // Unlike Cover, Analyse treats a session that produced no snapshots as a failure, because it
      // has nothing to report.
      if (snapshotDescriptors.Count() == 0)
      {
        logger.LogError(ErrorKind.NoSnapshotsCreated, "No snapshots were created during coverage session");
        return false;
      }

      IStorageDescriptor mergedSnapshotDescriptor;
      // A single snapshot is reported directly without merging, so the merged descriptor is the
      // same object as the source descriptor.
      if (snapshotDescriptors.Count() == 1)
        mergedSnapshotDescriptor = snapshotDescriptors.First();
      else if (!DoMerge(snapshotDescriptors, parameters.TempDir, logger, out mergedSnapshotDescriptor))
        return false;

      // If the report fails, the method returns before deleting, so the snapshots stay on disk.
      if (!DoReport(mergedSnapshotDescriptor, parameters.Output, parameters.IncludeStatementInfo, logger))
        return false;

      // The set removes duplicate paths. With one snapshot, its index file is added twice (once as
      // a source and once as the merged result) but is deleted only once.
      HashSet<string> indexFilesToDelete = new HashSet<string>();
      foreach (IStorageDescriptor descriptor in snapshotDescriptors)
      {
        if (descriptor is FileSystemStorageDescriptor)
          indexFilesToDelete.Add(((FileSystemStorageDescriptor) descriptor).IndexFile);
      }

      // The merged snapshot is temporary too, so it is deleted along with the sources once the
      // report has been written.
      if (mergedSnapshotDescriptor is FileSystemStorageDescriptor)
        indexFilesToDelete.Add(((FileSystemStorageDescriptor) mergedSnapshotDescriptor).IndexFile);

      // The result is true only if every file was deleted; report generation has already succeeded
      // by this point.
      return DoDelete(indexFilesToDelete, logger);
    }

    /// <summary>
    /// Deletes the specified set of index files.
    /// </summary>
    /// <param name="indexFiles">The index files.</param>
    /// <param name="logger">My logger.</param>
    /// <returns>
    ///   <b>True</b> if succeeded. Otherwise <b>false</b>.
    /// </returns>
    private static bool DoDelete(IEnumerable<string> indexFiles, [NotNull] ILogger logger)
    {
      // A failure on one file sets the flag and the loop goes on, so the remaining files are still
      // tried.
      bool succeeded = true;
      // The file names are enumerated outside the try, so an exception from GetFileNames (for
      // example, a missing directory) leaves this method instead of being logged.
      foreach (string fileName in from indexFile in indexFiles
                                  from fileName in GetFileNames(indexFile)
                                  select fileName)
      {
        try
        {
          // File.Delete does not throw for a file that doesn't exist, so a file already removed
          // doesn't count as a failure.
          File.Delete(fileName);
        }
        catch (Exception ex)
        {
          logger.LogError(ErrorKind.DeleteFailed,
            string.Format("Failed to delete file '{0}'. {1}", fileName, ex.Message));
          succeeded = false;
        }
      }

      return succeeded;
    }

    /// <summary>
    /// Does coverage.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="snapshotDescriptors">The produced snapshot descriptors.</param>
    /// <returns>The completion status.</returns>
    private static bool DoCover([NotNull] ICoverageParams parameters, [NotNull] ILogger logger,
                                out IEnumerable<IStorageDescriptor> snapshotDescriptors)
    {
      // The out value is set first, so callers get an empty sequence rather than null when this
      // returns false early.
      snapshotDescriptors = EmptyArray<IStorageDescriptor>.Instance;

      // Executable and Output are required and are checked before any defaults are applied to the
      // other fields.
      if (string.IsNullOrEmpty(parameters.Executable))
      {
        logger.LogError(ErrorKind.ExecutableNotSpecified, "Executable file wasn't specified");
        return false;
      }

      if (string.IsNullOrEmpty(parameters.Output))
      {
        logger.LogError(ErrorKind.OutputNotSpecified, "Output wasn't specified");
        return false;
      }

      // The fields below are written back into the caller's parameters object, so the caller sees
      // the defaults afterwards.
      if (parameters.Arguments == null)
        parameters.Arguments = string.Empty;

      // The working directory defaults to the executable's folder. For example, C:\tools\app.exe
      // gives C:\tools, while a bare app.exe gives an empty string.
      if (string.IsNullOrEmpty(parameters.WorkingDir))
        parameters.WorkingDir = Path.GetDirectoryName(parameters.Executable);

      // An empty temporary path is passed on to both the core and host options.
      if (parameters.TempDir == null)
        parameters.TempDir = string.Empty;

      // A null IncludeFilters means "cover everything" (InjectInfo.AllFilters). An empty, non-null
      // array is converted to no allow filters instead.
      InjectFilterInfo[] allowFilters = (parameters.Filters != null) && (parameters.Filters.IncludeFilters != null)
        ? ConvertFilters(parameters.Filters.IncludeFilters)
        : InjectInfo.AllFilters;

      // A null ExcludeFilters means nothing is excluded.
      InjectFilterInfo[] denyFilters = (parameters.Filters != null) && (parameters.Filters.ExcludeFilters != null)
        ? ConvertFilters(parameters.Filters.ExcludeFilters)
        : EmptyArray<InjectFilterInfo>.Instance;

      // File.Exists resolves a relative path against the runner's current directory, not against
      // WorkingDir.
      if (!File.Exists(parameters.Executable))
      {
        logger.LogError(ErrorKind.ExecutableDoesntExist, "Executable file doesn't exist");
        return false;
      }


      // set up host parameters
      IHostParameters hostParameters = new LocalHostParameters
        {
          AddressFamily = AddressFamily.InterNetwork
        };

      // set up core options
      ICoreOptions coreOptions = new CoreOptions
        {
          ControlKind = ControlKind.ShortConsole,
          CoreConfiguration = CoreConfiguration.Default,
          CoreLogMask = CoreLogMask.Warning,
          SnapShotDestination = SnapShotDestination.SnapshotFile,
          CoreTempPath = parameters.TempDir
        };

      // set up host options
      HostOptions hostOptions = new HostOptions
        {
          HostTempPath = parameters.TempDir
        };

      // set up coverage information
      CoverageInfo coverageInfo = new CoverageInfo
        {
          InjectInfo = new InjectInfo
            {
              AllowFilters = allowFilters,
              DenyFilters = denyFilters
            },
          StatementGather = StatementGather.AllStatementsAndAssemblies
        };

      // set up standalone launcher parameters
      StandaloneArgument argumentStandalone = new StandaloneArgument
        {
          FileName = parameters.Executable,
          Arguments = parameters.Arguments,
          CreateNoWindow = true,
          WorkingDirectory = parameters.WorkingDir,
          ProfileChildProcesses = true
        };


      // set up run configuration
      Configuration configuration = new Configuration
        {
          HostParameters = hostParameters,
          CoreOptions = coreOptions,
          HostOptions = hostOptions,
          Info = coverageInfo,
          Argument = argumentStandalone
        };


      // coverage-run

      CoverageSessionResult coverageResult;
      // Any exception from the launch is logged as CoverageFailed, and the method returns false.
      try
      {
        // Each session message is stamped with DateTime.Now in local time.
        logger.LogMessage(string.Format("Coverage session started [{0}]", DateTime.Now));

        // LaunchAndWait returns only when the launched run has finished, so the snapshots it
        // reports are complete.
        coverageResult = Shell.Instance.GetComponent<ILauncherFacade>().LaunchAndWait(configuration,
          LauncherConflictResolutionPolicy.Abort);
        // The descriptors are taken from the launch result only on success, so on failure the out
        // value stays the empty array.
        snapshotDescriptors = coverageResult.IndexFileDescriptors;

        logger.LogMessage(string.Format("Coverage session finished [{0}]", DateTime.Now));

        return true;
      }
      catch (Exception ex)
      {
        logger.LogError(ErrorKind.CoverageFailed,
          string.Format("Coverage session failed [{0}]. {1}", DateTime.Now, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Merges the specified snapshots.
    /// </summary>
    /// <param name="sourceDescriptors">The source descriptors.</param>
    /// <param name="tempDir">Desired directory with temporary files.</param>
    /// <param name="logger">My logger.</param>
    /// <param name="resultingDescriptor">The resulting snapshot.</param>
    /// <returns>
    /// <b>true</b> should merging succeed. Otherwise <b>false</b>.
    /// </returns>
    private static bool DoMerge(IEnumerable<IStorageDescriptor> sourceDescriptors,
                                string tempDir, ILogger logger,
                                out IStorageDescriptor resultingDescriptor)
    {
      try
      {
        // An empty tempDir uses CreateUniqueTempFile; otherwise the file is created in the given
        // directory. That file's path becomes the index file of the merged snapshot.
        resultingDescriptor = new FileSystemStorageDescriptor(string.IsNullOrEmpty(tempDir)
          ? TempUtil.CreateUniqueTempFile("ssm")
          : TempUtil.CreateSpecificUniqueTempFile(tempDir, "ssm"));
        logger.LogMessage(string.Format("Snapshot merging started [{0}]", DateTime.Now));
        // Count enumerates the sources. When the sources come from Merge's lazy Select, this
        // builds one set of descriptors, and the Merge call below builds another.
        logger.LogMessage(string.Format("Source snapshots number: {0}", sourceDescriptors.Count()));

        // NullProgressIndicator is passed in, so the merge reports no progress.
        Shell.Instance.GetComponent<ICoverageSnapshotManager>().Merge(
          sourceDescriptors, resultingDescriptor, NullProgressIndicator.Instance);

        logger.LogMessage(string.Format("Snapshot merging finished [{0}]", DateTime.Now));
        return true;
      }
      catch (Exception ex)
      {
        logger.LogError(ErrorKind.MergingFailed,
          string.Format("Snapshot merging failed [{0}]. {1}", DateTime.Now, ex.Message));
        // The out value must be assigned on this path as well; callers treat null together with
        // false as "no merged snapshot".
        resultingDescriptor = null;
        return false;
      }
    }

    /// <summary>
    /// Does report.
    /// </summary>
    /// <param name="sourceDescriptor">The source descriptor.</param>
    /// <param name="reportFileName">The report file name.</param>
    /// <param name="includeStatementInfo">Indicates whether to include statement-level information into report or not.</param>
    /// <param name="logger">My logger.</param>
    /// <returns>
    /// <b>true</b> should creation succeed. Otherwise <b>false</b>.
    /// </returns>
    private static bool DoReport(IStorageDescriptor sourceDescriptor, string reportFileName,
                                 bool includeStatementInfo, ILogger logger)
    {
      try
      {
        logger.LogMessage(string.Format("Report generation started [{0}]", DateTime.Now));

        var settings = new XmlWriterSettings {Indent = true};
        // The using blocks dispose in reverse order: the coverage model first, then the XmlWriter,
        // which flushes its output, then the StreamWriter. This happens even though the method
        // returns inside the innermost block.
        using (var sw = new StreamWriter(reportFileName))
          using (var xw = XmlWriter.Create(sw, settings))
            using (var coverageModel = Shell.Instance.GetComponent<ICoverageModelManager>().
              CreateModel(sourceDescriptor, NullProgressIndicator.Instance))
            {
              // With ascending name order, nodes are sorted by name in the XML report.
              coverageModel.Comparer = NodeNameComparer.Ascending;

              // Statement-level detail is written only when includeStatementInfo is true.
              Shell.Instance.GetComponent<IReportManager>().
                CreateXmlReport(coverageModel, includeStatementInfo, xw);

              logger.LogMessage(string.Format("Report generation finished [{0}]", DateTime.Now));
              return true;
            }
      }
      catch (Exception ex)
      {
        // A failure at any point, including an output file that can't be opened, is logged as
        // ReportFailed. Any partly written report file is left as it is.
        logger.LogError(ErrorKind.ReportFailed,
          string.Format("Report generation failed [{0}]. {1}", DateTime.Now, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Gets the names of the files.
    /// </summary>
    /// <param name="indexFile">The index file.</param>
    /// <returns></returns>
    private static IEnumerable<string> GetFileNames(string indexFile)
    {
      // The index file path acts as a name prefix. The snapshot's files are taken to be those
      // beside it named with that prefix plus a dot.
      List<string> fileNames = new List<string>();
      // A bare file name gives a null or empty directory; empty then means the current working
      // directory, which is searched as ".".
      var indexFileDirectory = Path.GetDirectoryName(indexFile) ?? string.Empty;
      // For example, snap\a.idx gives the directory snap and the pattern a.idx.* (a.idx followed
      // by a dot and anything).
      var wildcardPattern = Path.GetFileName(indexFile) + ".*";
      // Directory.GetFiles returns paths that include the searched directory, so each name is
      // combined from the file name alone and keeps the directory as the index file gives it.
      fileNames.AddRange(
        Directory.GetFiles(indexFileDirectory.Length == 0 ? "." : indexFileDirectory, wildcardPattern).
          Select(fileName => Path.Combine(indexFileDirectory, Path.GetFileName(fileName))));

      // The list is fully built before it is returned, so an error in the directory search shows
      // up here and not later during enumeration.
      return fileNames;
    }

    /// <summary>
    /// Reads coverage result data.
    /// </summary>
    /// <param name="sourceFiles">The source files.</param>
    /// <param name="indexFiles">The result-receiving parameter.</param>
    /// <param name="logger">My logger.</param>
    /// <returns><para>True</para> if succeeded. Otherwise <para>false</para>.</returns>
    private static bool ReadIndexFiles(IEnumerable<string> sourceFiles, out IEnumerable<string> indexFiles,
                                       ILogger logger)
    {
      // The out value points at the same list from the start, so an early false still hands back
      // whatever paths were gathered before the failure.
      var indexFileList = new List<string>();
      indexFiles = indexFileList;

      foreach (string sourceFile in sourceFiles)
      {
        CoverageResult coverageResult;
        // The first unreadable or invalid source ends the read; paths from earlier sources are
        // kept in the list.
        if (!ConsoleRunnerXmlUtil.ReadSource(sourceFile, out coverageResult, logger))
          return false;

        // Before the paths are used, every string in the result is passed through TrimUtil.Trim.
        coverageResult.UpdateStrings(TrimUtil.Trim);

        // A result with no IndexFiles adds nothing. If every source is like that, the list is
        // empty, which Merge and Report then reject.
        if (coverageResult.IndexFiles != null)
          indexFileList.AddRange(coverageResult.IndexFiles);
      }

      // This assigns the same list again; callers receive every path from every source, in source
      // order.
      indexFiles = indexFileList;
      return true;
    }

    /// <summary>
    /// Converts filters to proper format.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    private static InjectFilterInfo[] ConvertFilters([NotNull] FilterEntry[] source)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      // Entries map one to one and keep their order, and the module, class and function masks are
      // copied over unchanged.
      InjectFilterInfo[] result = new InjectFilterInfo[source.Length];
      for (int i = 0; i < source.Length; i++)
        result[i] = new InjectFilterInfo
          {
            ModuleFilter = source[i].ModuleMask,
            ClassFilter = source[i].ClassMask,
            FunctionFilter = source[i].FunctionMask
          };
      return result;
    }
  }
}
