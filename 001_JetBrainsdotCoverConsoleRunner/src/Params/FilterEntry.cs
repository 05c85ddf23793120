using System;
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// An entry in CoverageFilters.FilterEntries array.
  /// </summary>
  [XmlType]
  public sealed class FilterEntry: IStringContainer
  {
    /// <summary>
    /// Module mask expression
    /// </summary>
    [XmlElement]
    public string ModuleMask { get; set; }

    /// <summary>
    /// Class mask expression
    /// </summary>
    [XmlElement]
    public string ClassMask { get; set; }

    /// <summary>
    /// Function mask expression
    /// </summary>
    [XmlElement]
    public string FunctionMask { get; set; }

    #region IStringContainer Members

    /// <summary>
    /// Updates strings using the specified updater.
    /// </summary>
    /// <param name="updater">The string updater.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // A null updater skips every field; otherwise all three masks are passed through it even
      // when they are null.
      if (updater == null)
        return;
      // The updater must accept null, because an element absent from the XML leaves its mask null.
      ModuleMask = updater(ModuleMask);
      ClassMask = updater(ClassMask);
      FunctionMask = updater(FunctionMask);
    }

    #endregion
  }
}
