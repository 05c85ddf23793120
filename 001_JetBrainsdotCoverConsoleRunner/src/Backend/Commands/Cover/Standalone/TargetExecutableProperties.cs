/*
 * Bit flags describing a target; TestRunner is 4|8|16 = 28, so HasFlag(TestRunner) needs all three
 * runner bits.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [Flags]
  internal enum TargetExecutableProperties
  {
    DotNetCore = 1,
    CanBuild = 2,
    NUnitRunner = 4,
    XUnitRunner = 8,
    MsTestRunner = 16,
    TestRunner = NUnitRunner | XUnitRunner | MsTestRunner
  }
}
