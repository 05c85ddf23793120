/*
 * A shell-component tool window factory that reports no frame as required. If a frame is requested
 * anyway, it returns one whose Show and Close do nothing.
 */
using JetBrains.Application;
using JetBrains.Application.UI;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.Application.Threading;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  [ShellComponent]
  internal class MockTopLevelToolWindowFrameFactory : TopLevelToolWindowFrameFactory
  {
    /// <summary>
    /// The frame only passes its lifetime and locks to the base frame.
    /// </summary>
    private class MockToolWindowFrame : TopLevelToolWindowFrameBase
    {
      public MockToolWindowFrame(Lifetime lifetime, IShellLocks locks) : base(lifetime, locks)
      {
      }

      public override void Show(bool activate = true)
      {
      }

      public override void Close()
      {
      }
    }

    public MockTopLevelToolWindowFrameFactory(Lifetime lifetime, IShellLocks locks) : base(lifetime, locks)
    {
    }

    public override TopLevelToolWindowFrameBase CreateTopLevelFrame(Lifetime lifetime,
                                                                    ToolWindowDescriptor toolWindowDescriptor)
    {
      // The descriptor is ignored, and every frame shares the factory's inherited locks.
      return new MockToolWindowFrame(lifetime, myLocks);
    }


    public override bool IsFrameRequired(ToolWindowDescriptor toolWindowDescriptor)
    {
      // Returns false for every descriptor.
      return false;
    }
  }
}
