using System;

namespace Sample
{
  /// <summary>Marks a method that a test leaves out of coverage with --AttributeFilters.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class SkipCoverageAttribute : Attribute { }

  public static class Program
  {
    /// <summary>Args: a number (or "wait"), and optionally the exit code to return.</summary>
    public static int Main(string[] args)
    {
      var n = args.Length > 0 ? Parse(args[0]) : 0;
      Console.WriteLine("Sample: " + Describe(n) + ", square " + Square(n));
      Console.WriteLine("Sample: area " + new Shapes.Rectangle { Width = n, Height = 2 }.Area);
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

    /// <summary>"wait" blocks until standard input closes, then counts as 1.</summary>
    private static int Parse(string arg)
    {
      if (arg != "wait")
        return int.Parse(arg);
      Console.WriteLine("Sample: waiting for input to close");
      Console.In.ReadToEnd();
      return 1;
    }
  }
}
