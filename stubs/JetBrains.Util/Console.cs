// Stand-in for the vendor's console output helper.
namespace JetBrains.Util.Console
{
  public static class OutputUtil
  {
    /// <summary>Writes a line to standard output, formatted as string.Format when arguments are given.</summary>
    public static void WriteLineOutput(string message, params object[] args) =>
      System.Console.WriteLine(args == null || args.Length == 0 ? message : string.Format(message, args));
  }
}
