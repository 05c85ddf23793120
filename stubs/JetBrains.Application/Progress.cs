// Stand-in for the vendor's progress indicators: a named progress whose current step is observable.
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Progress
{
  public interface IProgressIndicator
  {
    IProperty<string> StepName { get; }
  }

  public class ProgressIndicator : IProgressIndicator
  {
    public ProgressIndicator(Lifetime lifetime) { }

    public IProperty<string> Name { get; } = new Property<string>();
    public IProperty<string> StepName { get; } = new Property<string>();
  }

  public static class NullProgressIndicator
  {
    public static IProgressIndicator Create() => new ProgressIndicator(Lifetime.Eternal);
  }
}
