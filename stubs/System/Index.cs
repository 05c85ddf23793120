// Stand-in for System.Index of newer frameworks, which the compiler needs for '^n' on net48.
namespace System
{
  /// <summary>The index type C# uses for '^n'; the .NET Framework does not have it.</summary>
  public readonly struct Index
  {
    private readonly int myValue;

    public Index(int value, bool fromEnd = false)
    {
      myValue = fromEnd ? ~value : value;
    }

    public int GetOffset(int length) => myValue < 0 ? length + myValue + 1 : myValue;
  }
}
