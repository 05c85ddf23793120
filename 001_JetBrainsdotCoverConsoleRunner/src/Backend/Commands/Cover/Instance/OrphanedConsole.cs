using System;
using System.IO;
using System.Text;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  /// <summary>
  /// The starter of an instance stops reading its output at the ready line and exits. .NET drops
  /// console writes to such a closed pipe; Mono throws IOException ("Write fault"), which would end
  /// the instance at its next message. This makes Mono drop them too.
  /// </summary>
  internal static class OrphanedConsole
  {
    public static void DropWriteFaults()
    {
      Console.SetOut(new Writer(Console.Out));
      Console.SetError(new Writer(Console.Error));
    }

    private sealed class Writer : TextWriter
    {
      private readonly TextWriter myInner;

      public Writer(TextWriter inner) { myInner = inner; }

      public override Encoding Encoding => myInner.Encoding;
      public override void Write(char value) => Try(() => myInner.Write(value));
      public override void Write(string value) => Try(() => myInner.Write(value));
      public override void Write(char[] buffer, int index, int count) => Try(() => myInner.Write(buffer, index, count));
      public override void WriteLine(string value) => Try(() => myInner.WriteLine(value));
      public override void Flush() => Try(myInner.Flush);

      private static void Try(Action write)
      {
        try { write(); }
        catch (IOException) { }
      }
    }
  }
}
