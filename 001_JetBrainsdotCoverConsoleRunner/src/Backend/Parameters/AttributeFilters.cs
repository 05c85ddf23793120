namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  /// <summary>
  /// Attribute filter configuration.
  /// </summary>
  internal sealed class AttributeFilters
  {
    /// <summary>
    /// Gets or sets filtering rules.
    /// </summary>
    public AttributeFilterEntry[] Filters { get; set; }
  }
}
