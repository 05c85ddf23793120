/*
 * Validates and completes the parsed coverage parameters and builds the CoverCommand from them.
 * The single Instance registers the command as "cover" with short name "c", its help text, and the
 * XML and bag parsers that fill a fresh CoverageParams from CreateParams.
 * PrepareCommandWithGivenParams checks the target, working, temp and output paths, fills defaults
 * and builds the filter set. It then creates a coverage configuration inside the shell executor
 * and applies the target, filters, log masks and symbol path to it before returning the command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.LaunchingServices.Interface;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverCommandDescriptor : ParamsBasedCommandDescriptor<CoverageParams>
  {
    public static readonly ICommandDescriptor Instance = new CoverCommandDescriptor();

    private CoverCommandDescriptor() : base("cover", "c", new HelpResource("CoverCommandHelp.txt"),
                                            new CoverageParamsXmlParser(), new CoverageParamsBagParser())
    {
    }

    /// <summary>
    /// Matches CoverageParamsXmlParser.CoverageXmlArgumentName, the bag key that names the XML
    /// configuration file.
    /// </summary>
    protected override string XmlArgumentName
    {
      get { return "CoverageXml"; }
    }

    protected override CoverageParams CreateParams()
    {
      return new CoverageParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context,
                                                                       CoverageParams parameters)
    {
      if (string.IsNullOrEmpty(parameters.TargetExecutable.Value))
      {
        throw new ValidationException("Target executable is not specified");
      }
      if (!File.Exists(parameters.TargetExecutable.Value))
      {
        throw new ValidationException("Target executable doesn't exist");
      }

      // An empty working directory defaults to the executable's own directory; a given one must
      // already exist.
      if (string.IsNullOrEmpty(parameters.TargetWorkingDir.Value))
      {
        parameters.TargetWorkingDir.SetValue(Path.GetDirectoryName(parameters.TargetExecutable.Value),
          "descr");
      }
      else if (!Directory.Exists(parameters.TargetWorkingDir.Value))
      {
        throw new ValidationException("Target working directory doesn't exist");
      }

      // The temp directory is optional, but when given it must exist, since it is not created
      // here.
      if (!string.IsNullOrEmpty(parameters.TempDir.Value) && !Directory.Exists(parameters.TempDir.Value))
      {
        throw new ValidationException("Specified temp directory doesn't exist");
      }

      if (string.IsNullOrEmpty(parameters.Output.Value))
      {
        throw new ValidationException("Coverage output is not specified.");
      }
      // The output must name a file. An existing directory is rejected, while a file that does not
      // exist yet is accepted because CoverCommand creates its directory.
      if (Directory.Exists(parameters.Output.Value))
      {
        throw new ValidationException("Value specified as coverage output is a directory. File name expected.");
      }



      // Null temp directory and null target arguments are turned into empty strings, so the
      // configuration and CoverCommand never receive null for them.
      if (parameters.TempDir.Value == null)
      {
        parameters.TempDir.SetValue(string.Empty, "descr");
      }

      if (parameters.TargetArguments.Value == null)
      {
        parameters.TargetArguments.SetValue(string.Empty, "descr");
      }

      var coverageFilters = parameters.Filters.Value;

      // Include and exclude lists fall back independently. If only exclude filters are given, the
      // include list comes from the include-all set and the excludes are converted.
      IEnumerable<CoverageFilter> includeFilters = coverageFilters != null && coverageFilters.IncludeFilters != null
        ? ConvertFilters(coverageFilters.IncludeFilters)
        : CoverageFilterSet.IncludeAllFilterSet.IncludeFilters;

      IEnumerable<CoverageFilter> excludeFilters = coverageFilters != null && coverageFilters.ExcludeFilters != null
        ? ConvertFilters(coverageFilters.ExcludeFilters)
        : CoverageFilterSet.IncludeAllFilterSet.ExcludeFilters;

      var filters = new CoverageFilterSet(includeFilters, excludeFilters);

      ICoverageConfiguration configuration = null;
      // The configuration is assigned inside the executor delegate and checked afterwards, because
      // the delegate has no return value.
      context.ShellExecutor.Invoke(
        componentContainer =>
          {
            configuration =
              componentContainer.GetComponent<IConfiguratorFacade>().CreateConfiguration(
                ConfigurationContext.RegularProfiling);
          });
      if (configuration == null)
      {
        throw new CommandExecutionException("Failed to create launch configuration");
      }

      // The mask is split on ';', so "a;b" sets two masks. Any error the configuration raises for
      // them is reported as a validation error.
      if (!string.IsNullOrEmpty(parameters.CoreLogMask.Value))
      {
        try
        {
          configuration.SetCoreLogMasks(parameters.CoreLogMask.Value.Split(';'));
        }
        catch (Exception e)
        {
          throw new ValidationException("Incorrect core log mask. " + e.Message, e);
        }
      }

      // The last argument is the negation of InheritConsole.
      configuration.SetStandaloneArgument(parameters.TargetExecutable.Value, parameters.TargetArguments.Value,
                                          parameters.TargetWorkingDir.Value, !parameters.InheritConsole.Value);
      configuration.SetFilters(filters);
      if (parameters.SymbolSearchPath.Value != null)
      {
        configuration.SetSymbolSearchPath(parameters.SymbolSearchPath.Value);
      }
      // Logging the configuration is for diagnostics only; a serialization failure is logged and
      // does not stop the command.
      try
      {
        Logger.LogMessage("Resulting coverage configuration: \n{0}", configuration.AsString());
      }
      catch (Exception e)
      {
        Logger.LogMessage("Failed to serialize coverage configuration to string.");
        Logger.LogExceptionSilently(e);
      }

      return new CoverCommand(context, configuration, parameters.TempDir.Value, parameters.Output.Value);
    }

    protected override bool AnalyseTargetArguments(CoverageParams parameters)
    {
      return parameters.AnalyseTargetArguments.Value;
    }

    /// <summary>
    /// Copies each entry's three masks into a CoverageFilter. ToArray makes the result a fixed
    /// list, so it is not rebuilt on each enumeration.
    /// </summary>
    private static IEnumerable<CoverageFilter> ConvertFilters([NotNull] IEnumerable<FilterEntry> source)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }
      return source.Select(f => new CoverageFilter
                                  {
                                    ModuleMask = f.ModuleMask,
                                    ClassMask = f.ClassMask,
                                    FunctionMask = f.FunctionMask
                                  }).ToArray();
    }
  }
}
