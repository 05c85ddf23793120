namespace JetBrains.dotCover.ConsoleRunner.Commands
{
  /// <summary>
  /// Provides utility functions to work with command descriptors.
  /// </summary>
  public static class CommandDescriptorExtensions
  {
    /// <summary>
    /// Compares the command descriptor name/short name to a target name.
    /// </summary>
    /// <param name="descriptor">Descriptor to check.</param>
    /// <param name="targetName">Target name.</param>
    /// <returns>Comparison result.</returns>
    public static bool NameEquals(this ICommandDescriptor descriptor, string targetName)
    {
      // A match on either the full name or the short name counts, ignoring case, so "analyse",
      // "ANALYSE" and "a" all select the same descriptor. A null target matches only a descriptor
      // whose name or short name is null.
      return string.Equals(descriptor.Name, targetName, System.StringComparison.InvariantCultureIgnoreCase) ||
        string.Equals(descriptor.ShortName, targetName, System.StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
