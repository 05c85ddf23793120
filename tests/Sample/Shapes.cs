namespace Sample.Shapes
{
  /// <summary>A second namespace and source file, with auto-properties, for the report tests.</summary>
  public class Rectangle
  {
    public int Width { get; set; }
    public int Height { get; set; }
    public int Area => Width * Height;
  }
}
