namespace JetBrains.dotCover.ConsoleRunner.Params
{
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Defines parameters of coverage operation.
  /// </summary>
  [XmlType]
  public sealed class CoverageParams : ICoverageParams, IStringContainer
  {
    /// <summary>
    /// Gets or sets the executable.
    /// </summary>
    /// <value>The name of the executable.</value>
    [XmlElement]
    public string Executable { get; set; }

    /// <summary>
    /// Gets or sets the arguments.
    /// </summary>
    /// <value>The arguments.</value>
    [XmlElement]
    public string Arguments { get; set; }

    /// <summary>
    /// Gets or sets the working dir.
    /// </summary>
    /// <value>The working dir.</value>
    [XmlElement]
    public string WorkingDir { get; set; }

    /// <summary>
    /// Gets or sets the directory with temporary files.
    /// </summary>
    /// <value>
    /// The temporary dir.
    /// </value>
    [XmlElement]
    public string TempDir { get; set; }

    /// <summary>
    /// Gets or sets the (optional) filters.
    /// </summary>
    /// <value>
    /// The filters.
    /// </value>
    [XmlElement]
    public CoverageFilters Filters { get; set; }

    /// <summary>
    /// Gets or sets the name of the output file.
    /// </summary>
    /// <value>The name of the output.</value>
    [XmlElement]
    public string Output { get; set; }

    /// <summary>
    /// Updates all string data members using the method specified.
    /// </summary>
    /// <param name="updater">The updater.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // A null updater leaves all values unchanged.
      if (updater == null)
        return;

      // The updater receives null for unset properties and must accept it.
      Executable = updater(Executable);
      Arguments = updater(Arguments);
      WorkingDir = updater(WorkingDir);
      TempDir = updater(TempDir);
      Output = updater(Output);
      // Filters are optional, so nested strings are updated only when the filters object is
      // present.
      if (Filters != null)
        Filters.UpdateStrings(updater);
    }
  }
}
