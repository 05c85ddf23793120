namespace JetBrains.dotCover.ConsoleRunner.Params
{
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Defines include/exclude rules for coverage.
  /// </summary>
  [XmlType]
  public sealed class CoverageFilters : IStringContainer
  {
    /// <summary>
    /// Gets or sets the include filters.
    /// </summary>
    /// <value>
    /// The include filters.
    /// </value>
    [XmlArray]
    public FilterEntry[] IncludeFilters { get; set; }

    /// <summary>
    /// Gets or sets the exclude filters.
    /// </summary>
    /// <value>
    /// The exclude filters.
    /// </value>
    [XmlArray]
    public FilterEntry[] ExcludeFilters { get; set; }

    /// <summary>
    /// Updates all string data members using the method specified.
    /// </summary>
    /// <param name="updater">The updater.</param>
    public void UpdateStrings(Func<string, string> updater)
    {
      // A null updater makes this a no-op rather than an error.
      if (updater == null)
        return;

      if (IncludeFilters != null)
      {
        // Null entries inside the arrays are skipped rather than failing the whole update.
        foreach (var filter in IncludeFilters)
        {
          if (filter != null)
            filter.UpdateStrings(updater);
        }
      }

      if (ExcludeFilters != null)
      {
        foreach (var filter in ExcludeFilters)
        {
          if (filter != null)
            filter.UpdateStrings(updater);
        }
      }
    }
  }
}
