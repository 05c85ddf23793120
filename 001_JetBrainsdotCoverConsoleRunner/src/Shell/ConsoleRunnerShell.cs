/*
 * Application shell for the console runner, with invariant host culture and internal mode turned
 * off.
 */
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Application;
using JetBrains.Application.Parts;
using JetBrains.Util;
using JetBrains.ComponentModel;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Shell
{
  internal class ConsoleRunnerShell : ShellBase
  {
    [NotNull]
    public override CultureInfo HostCulture { get { return CultureInfo.InvariantCulture; } }

    public override bool IsInInternalMode { get { return false; } }

    public override ProgramConfigurations ProgramConfiguration { get { return (ProgramConfigurations)1; } }

    public ConsoleRunnerShell(
      [NotNull] IShellStarter shellStarter, [NotNull] IList<AssemblyConfiguration> assemblyConfigurations, PartsCatalogueSet catalogueSet)
      : base(shellStarter, assemblyConfigurations, catalogueSet)
    {
    }

    public override void Startup()
    {
      // Base startup runs first; components are then initialized inside a WriteLockCookie scope,
      // which is disposed once initialization finishes.
      base.Startup();

      using (WriteLockCookie.Create())
        InitializeComponents();
    }
  }
}
