using Sample;
using Sample.Shapes;
using Xunit;

namespace SampleTests
{
  /// <summary>Runs the sample's code: Main on a positive number, and a rectangle's area.</summary>
  public class ProgramTests
  {
    [Fact]
    public void MainReturnsTheExitCodeItIsGiven() => Assert.Equal(3, Program.Main(new[] { "5", "3" }));

    [Fact]
    public void AreaIsWidthTimesHeight() => Assert.Equal(6, new Rectangle { Width = 3, Height = 2 }.Area);
  }
}
