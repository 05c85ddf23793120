using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// XML serialization class for Delete command.
  /// </summary>
  [XmlType]
  public sealed class DeleteParams : IStringContainer
  {
    /// <summary>
    /// Get or set list of snapshots to be deleted.
    /// </summary>
    [XmlArray]
    public string[] Source { get; set; }

    #region IStringContainer Members

    /// <summary>
    /// Update the string properties.
    /// </summary>
    /// <param name="updater">The updater function.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // Nothing happens when either the snapshot list or the updater is null.
      if (Source != null && updater != null)
      {
        // Each entry is rewritten in place in the same array instance.
        for (int i = 0; i < Source.Length; ++i)
          Source[i] = updater(Source[i]);
      }
    }

    #endregion
  }
}
