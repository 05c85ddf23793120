using System;

namespace JetBrains.dotCover.ConsoleRunner.Params
{
  /// <summary>
  /// An interface implemented by types that provide update of string fields.
  /// </summary>
  public interface IStringContainer
  {
    /// <summary>
    /// Updates string fields of the class with provided delegate.
    /// </summary>
    /// <param name="updater">The delegate to be used to update values.</param>
    void UpdateStrings(Func<string, string> updater);
  }
}
