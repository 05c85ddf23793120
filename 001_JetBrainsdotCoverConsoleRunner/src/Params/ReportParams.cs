using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// Parameters for the Report command, read from XML.
  /// </summary>
  [XmlType]
  public sealed class ReportParams: IStringContainer
  {
    /// <summary>
    /// Path to a file with coverage data.
    /// </summary>
    [XmlElement]
    public string Source { get; set; }

    /// <summary>
    /// Path to an output file.
    /// </summary>
    [XmlElement]
    public string Output { get; set; }

    /// <summary>
    /// Specifies whether report should include statements information.
    /// </summary>
    [XmlElement]
    public bool IncludeStatementInfo { get; set; }

    #region IStringContainer Members

    /// <summary>
    /// Updates string fields of the class with provided delegate.
    /// </summary>
    /// <param name="updater">The updater delegate.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // Only the two path strings are updated; IncludeStatementInfo is not a string and stays as
      // read.
      if (updater == null)
        return;
      // Source and Output may be null if absent from the XML, and are passed to the updater as
      // they are.
      Source = updater(Source);
      Output = updater(Output);
    }

    #endregion
  }
}
