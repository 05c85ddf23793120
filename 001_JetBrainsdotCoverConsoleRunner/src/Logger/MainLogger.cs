/*
 * Writes messages and errors to standard output through one shared instance, and adds a pointer to
 * the help command after errors of selected kinds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace JetBrains.dotCover.ConsoleRunner.Logger
{
	public class MainLogger : ILogger
	{
    public static readonly ILogger Instance = new MainLogger();

    /// <summary>
    /// Only ParametersNotSpecified is registered, so only an empty command line prints the usage
    /// hint.
    /// </summary>
    private readonly ICollection<ErrorKind> myErrorKindsRequiringUsageInfo = new List<ErrorKind>();
    private static readonly string ExecutableName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

    private MainLogger()
    {
      myErrorKindsRequiringUsageInfo.Add(ErrorKind.ParametersNotSpecified);
    }

		public void LogMessage(string message)
		{
			System.Console.WriteLine(message);
		}

    public void LogError(ErrorKind errorKind, string message)
    {
      Console.WriteLine(message);
      if (myErrorKindsRequiringUsageInfo.Contains(errorKind))
        Console.WriteLine("Type '{0} help' for usage.", ExecutableName);
    }
  }
}
