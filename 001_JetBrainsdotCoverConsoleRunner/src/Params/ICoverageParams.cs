namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// An interface implemented by the classes used for serialization of coverage parameters.
  /// </summary>
  public interface ICoverageParams
  {
    /// <summary>
    /// Path to the executable to be run under coverage.
    /// </summary>
    string Executable { get; set; }

    /// <summary>
    /// Gets or sets the command line arguments to pass to Executable.
    /// </summary>
    string Arguments { get; set; }

    /// <summary>
    /// Gets or sets the working dir for the executable.
    /// </summary>
    string WorkingDir { get; set; }

    /// <summary>
    /// Gets or sets the path to a directory where coverage should store temporary data.
    /// </summary>
    string TempDir { get; set; }

    /// <summary>
    /// Gets or sets the filters used to exclude certain parts of assemblies from coverage.
    /// </summary>
    CoverageFilters Filters { get; set; }

    /// <summary>
    /// Gets or sets the path to a file where results of coverage should be saved.
    /// </summary>
    string Output { get; set; }
  }
}
