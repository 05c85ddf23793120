using System;

namespace Sample
{
  /// <summary>Marks a method that a test leaves out of coverage with --AttributeFilters.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class SkipCoverageAttribute : Attribute { }

  public static class Program
  {
    /// <summary>Args: a number, and optionally the exit code to return.</summary>
    public static int Main(string[] args)
    {
      var n = args.Length > 0 ? int.Parse(args[0]) : 0;
      Console.WriteLine("Sample: " + Describe(n) + ", square " + Square(n));
      Marked();
      return args.Length > 1 ? int.Parse(args[1]) : 0;
    }

    private static string Describe(int n)
    {
      if (n > 0)
        return "positive";
      return "not positive";
    }

    private static int Square(int n) => n * n;

    [SkipCoverage]
    private static void Marked() => Console.WriteLine("Sample: marked");

    private static void Unused() => Console.WriteLine("Sample: never");
  }
}
