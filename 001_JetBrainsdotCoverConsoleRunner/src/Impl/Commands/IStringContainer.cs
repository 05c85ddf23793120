/*
 * Lets a caller visit each string parameter of an object, with each one tagged as plain text, a
 * path or an argument list.
 */
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.Annotations;
using JetBrains.Util;
using System;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal interface IStringContainer
  {
    void UpdateStrings([CanBeNull] Action<IParameterValue<string>, StringParameterType> updater);
  }

  public enum StringParameterType
  {
    Regular,
    Path,
    Arguments
  }
}
