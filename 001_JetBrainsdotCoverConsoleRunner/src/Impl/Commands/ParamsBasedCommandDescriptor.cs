/*
 * Turns a parameters bag into a prepared command in a fixed order. It creates a fresh TParams,
 * runs each parser over the context's bag and logs the result. It then optionally rewrites
 * relative paths to absolute and hands the parameters to the subclass's
 * PrepareCommandWithGivenParams. Parse and conversion errors are rethrown as ValidationException
 * naming the command, with the original as inner exception. Conversion goes through
 * TParams.UpdateStrings, so only the strings a parameter class passes to its updater are touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Analyse;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.dotCover.ConsoleRunner.Util;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  /// <summary>
  /// Base implementation for commands using parameters based on a parameters' interface.
  /// </summary>
  /// <typeparam name="TParams">Parameters type.</typeparam>
  internal abstract class ParamsBasedCommandDescriptor<TParams> : XmlConfigurableCommandDescriptor
    where TParams : IStringContainer
  {
    /// <summary>
    /// Parsers run in array order on the same TParams instance, so a later parser sees, and can
    /// override, what earlier ones set.
    /// </summary>
    private readonly IEnumerable<IParametersParser<TParams>> myParametersParsers;

    protected ParamsBasedCommandDescriptor(string name, string shortName, IHelpResource help,
      params IParametersParser<TParams>[] parametersParsers)
      : base(name, shortName, help)
    {
      myParametersParsers = parametersParsers;
    }

    public override IValidatedCommand PrepareCommand(ICommandExecutionContext context)
    {
      Logger.LogMessage("Parsing arguments for '{0}' command...", Name);
      // A new instance per call, so preparing the command twice never shares parameter state.
      TParams parameters = CreateParams();
      try
      {
        foreach (IParametersParser<TParams> parser in myParametersParsers)
        {
          parser.Parse(context.ParametersBag, parameters);
        }
      }
      catch (Exception ex)
      {
        throw new ValidationException(string.Format("Failed to parse '{0}' command parameters. {1}", Name, ex.Message), ex);
      }

      Logger.LogMessage("Parsed parameters: \n" + ConsoleRunnerXmlUtil.WriteEntityToString(parameters));

      // Conversion happens only when the execution context asks for it; otherwise paths stay as
      // written.
      if (context.ConvertPathsToAbsolute)
      {
        try
        {
          // The base hook returns false, so argument strings are skipped unless a subclass
          // overrides it.
          bool analyseTargetArguments = AnalyseTargetArguments(parameters);
          string parametersXmlFilePath = context.ParametersBag.GetValueOrNull(XmlArgumentName);
          // XML-origin paths resolve against the config file's folder. For example, config path
          // conf\a.xml with current directory C:\w gives C:\w\conf. With no config path, the
          // current directory is used.
          string xmlFileDirectory = string.IsNullOrEmpty(parametersXmlFilePath)
            ? Directory.GetCurrentDirectory()
            : Path.GetDirectoryName(Path.GetFullPath(parametersXmlFilePath));

          parameters.UpdateStrings((parameterValue, parameterType) =>
            ConvertPathToAbsolute(parameterValue, parameterType, xmlFileDirectory, analyseTargetArguments));

          Logger.LogMessage("Parameters after relative to absolute path conversion: \n" + ConsoleRunnerXmlUtil.WriteEntityToString(parameters));
        }
        catch (Exception ex)
        {
          throw new ValidationException(string.Format("Failed to convert relative paths to absolute in parameters for the '{0}' command. {1}", Name, ex.Message), ex);
        }
      }

      return PrepareCommandWithGivenParams(context, parameters);
    }

    protected virtual bool AnalyseTargetArguments(TParams parameters)
    {
      return false;
    }

    /// <summary>
    /// Creates a parameters instance which later will be used to build a command.
    /// </summary>
    /// <returns>Parameters instance.</returns>
    protected abstract TParams CreateParams();

    /// <summary>
    /// Prepares the command with parameters resolved using parsers.
    /// </summary>
    /// <param name="context">Execution context.</param>
    /// <param name="parameters">Parameters resolved using parsers.</param>
    /// <returns>Command to execute.</returns>
    protected abstract IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, TParams parameters);

    private static void ConvertPathToAbsolute(IParameterValue<string> parameterValue, StringParameterType parameterType,
      string xmlFileDirectory, bool analyseTargetArguments)
    {
      // Null or empty values have nothing to resolve.
      if (string.IsNullOrEmpty(parameterValue.Value))
        return;

      if (!analyseTargetArguments && parameterType == StringParameterType.Arguments)
        return;

      // Only values whose origin is "xml" use the config folder. Command-line, default and already
      // converted values resolve against the current directory.
      string basePath = parameterValue.Origin == "xml" /* Path is specified in an XML config file */
        ? xmlFileDirectory
        : Directory.GetCurrentDirectory();

      // Arguments strings have each relative path inside them converted; other types are treated
      // as one path.
      string resolvedValue = parameterType == StringParameterType.Arguments
        ? TargetArgumentsProcessor.ConvertRelativePathsToAbsoluteInArgumentsString(parameterValue.Value, basePath)
        : TargetArgumentsProcessor.ConvertRelativePathToAbsolute(parameterValue.Value, basePath);

      // Stores the result with origin "descr", so the Origin check above would no longer choose
      // the XML directory for this value.
      parameterValue.SetValue(resolvedValue, "descr");
    }
  }
}
