using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// Parameters for the List command, read from XML.
  /// </summary>
  [XmlType]
  public sealed class ListParams: IStringContainer
  {
    /// <summary>
    /// Names of coverage snapshots.
    /// </summary>
    [XmlArray]
    public string[] Source { get; set; }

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
      // A null updater leaves both Source and Output unchanged.
      if (updater == null)
        return;
      if (Source != null)
      {
        for (int i = 0; i < Source.Length; i++)
          Source[i] = updater(Source[i]);
      }
      // Output goes through the updater even when it is null, so the updater must tolerate null
      // input.
      Output = updater(Output);
    }

    #endregion
  }
}
