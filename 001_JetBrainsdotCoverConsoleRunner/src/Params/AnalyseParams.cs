/*
 * Holds the analyse command's settings as deserialized from XML, and lets a caller rewrite all of
 * its string values in one pass.
 */
using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  [XmlType]
  public sealed class AnalyseParams : ICoverageParams, IStringContainer
  {
    [XmlElement]
    public string Executable { get; set; }
    [XmlElement]
    public string Arguments { get; set; }
    [XmlElement]
    public string WorkingDir { get; set; }
    [XmlElement]
    public string TempDir { get; set; }
    [XmlElement]
    public CoverageFilters Filters { get; set; }
    [XmlElement]
    public bool IncludeStatementInfo { get; set; }
    [XmlElement]
    public string Output { get; set; }
    
    /// <summary>
    /// A null updater leaves everything unchanged. Otherwise each string property, plus the nested
    /// filters when present, passes through updater. IncludeStatementInfo is not a string and is
    /// left as it is.
    /// </summary>
    public void UpdateStrings(Func<string, string> updater)
    {
      if (updater == null)
        return;

      Executable = updater(Executable);
      Arguments = updater(Arguments);
      WorkingDir = updater(WorkingDir);
      TempDir = updater(TempDir);
      Output = updater(Output);

      if (Filters != null)
        Filters.UpdateStrings(updater);
    }
  }
}
