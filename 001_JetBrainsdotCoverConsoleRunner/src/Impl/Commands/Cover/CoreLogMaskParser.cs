/*
 * Combines a semicolon-separated list of CoreLogMask names into one flag value.
 */
#region
using System;
using System.Linq;
using JetBrains.Profiler.Host.Options;
#endregion

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal static class CoreLogMaskParser
  {
    static readonly Type EnumType = typeof (CoreLogMask);

    const char ValueSeparator = ';';

    public static CoreLogMask Parse(string source)
    {
      var values = source.Split(ValueSeparator);
      // Each name is OR-ed onto zero, case-sensitively; an unknown or empty name, including an
      // empty source, makes Enum.Parse throw.
      return
        values.Aggregate((CoreLogMask) 0,
          (current, value) => current | (CoreLogMask) Enum.Parse(EnumType, value));
    }
  }
}
