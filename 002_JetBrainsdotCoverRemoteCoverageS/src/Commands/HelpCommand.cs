/*
 * Implements the help command. It reads the usage text embedded as a manifest resource in the
 * executing assembly and writes it to the user through the message writer. The program also runs
 * it after reporting a missing, extra or unknown command.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class HelpCommand : IRemoteCoverageServerCommand
  {
    private HelpCommand()
    {
    }

    public string Name
    {
      get { return "help"; }
    }

    public string ShortName
    {
      get { return "h"; }
    }

    public bool RequiresElevatedPrivileges
    {
      get { return false; }
    }

    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      // The name must match the embedded file's manifest name exactly; a mismatch yields a null
      // stream, and the command throws rather than printing nothing.
      Stream helpTextStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(UsageHelpResourceName);
      if (helpTextStream == null)
        throw new ApplicationException("Usage help resource not found");
      using (var reader = new StreamReader(helpTextStream))
      {
        string message = reader.ReadToEnd();
        // An empty resource produces no output, but the command still returns NORMAL_RUN.
        if (!string.IsNullOrEmpty(message))
          messageWriter.WriteInteractiveUserMessage(message);
      }
      return ErrorCode.NORMAL_RUN.AsInt32();
    }

    public static readonly HelpCommand Instance = new HelpCommand();
    private const string UsageHelpResourceName = "JetBrains.dotCover.RemoteCoverageServer.Src.Resources.UsageHelp.txt";
  }
}
