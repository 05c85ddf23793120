/*
 * Builds an ICommandLine from raw arguments. It drops null or empty entries and moves every
 * argument starting with '/' ahead of the others, keeping each group's own relative order.
 */
using System.Collections.Generic;
using JetBrains.Application;

namespace JetBrains.dotCover.ConsoleRunner.Impl
{
  internal static class CommandLineFactory
  {
    private const char SpecialArgumentIdentifier = '/';
    public static ICommandLine Create(IEnumerable<string> args)
    {
      /* Extracting special parameters and putting them to the beginning of the array */
      var otherArguments = new List<string>();
      var slashArguments = new List<string>();
      foreach (string arg in args)
      {
        if (string.IsNullOrEmpty(arg))
          continue;

        if (arg[0] == SpecialArgumentIdentifier)
        {
          slashArguments.Add(arg);
        }
        else otherArguments.Add(arg);
      }

      // Example: {"cover", "/x", "a"} becomes {"/x", "cover", "a"}.
      slashArguments.AddRange(otherArguments);
      return new CommandLine(slashArguments.ToArray());
    }
  }
}
