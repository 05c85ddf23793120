using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// Parameters for the Merge command, read from XML.
  /// </summary>
  [XmlType]
  public sealed class MergeParams: IStringContainer
  {
    /// <summary>
    /// Names of coverage snapshots.
    /// </summary>
    [XmlArray]
    public string[] Source { get; set; }

    /// <summary>
    /// Path to a directory where merge process should store temporary data.
    /// </summary>
    [XmlElement]
    public string TempDir { get; set; }
    
    /// <summary>
    /// Output file name.
    /// </summary>
    [XmlElement]
    public string Output { get; set; }

    #region IStringContainer Members

    /// <summary>
    /// Updates string fields of the class with provided delegate.
    /// </summary>
    /// <param name="updater">The delegate to be used to update values.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // A null updater makes this a no-op for all fields.
      if (updater == null)
        return;
      // A null Source array is skipped, but TempDir and Output are still updated.
      if (Source != null)
      {
        for (int i = 0; i < Source.Length; i++)
          Source[i] = updater(Source[i]);
      }
      // TempDir and Output may be null here, so the updater is expected to handle null.
      TempDir = updater(TempDir);
      Output = updater(Output);
    }

    #endregion
  }
}
