/*
 * Validation and error-wrapping helpers for command parameters. Missing or malformed values raise
 * ValidationException, which becomes exit code -1 with a usage hint. Checks against the file
 * system raise CommandExecutionException, which becomes exit code -2. Apply is the common wrapper:
 * it lets these two exception types through unchanged and turns any other exception into an
 * "Incorrect value" ValidationException.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  public static class ParameterProcessorEx
  {
    public static void ValidateExistsFile(this IParameter<FileSystemPath> parameter)
    {
      // Does not check HasValue first, so it is meant for parameters already known to be set.
      if (!parameter.Value.ExistsFile)
        throw new CommandExecutionException(string.Format("{0}: file does not exist: {1}", parameter.Name, parameter.Value.FullPath));
    }

    public static void ValidateExistsDirectory(this IParameter<FileSystemPath> parameter)
    {
      if (!parameter.Value.ExistsDirectory)
        throw new CommandExecutionException(string.Format("{0}: directory does not exist: {1}", parameter.Name, parameter.Value.FullPath));
    }

    public static void ValidateHasValue<T>(this IParameter<T> parameter)
    {
      if (!parameter.HasValue)
        throw new ValidationException(string.Format("'{0}' parameter is not specified", parameter.Name));
    }

    public static void EnsureDirectoryExistsForFile(this IParameter<FileSystemPath> parameter)
    {
      parameter.ValidateHasValue();
      var file = parameter.Value;

      // A path naming an existing directory is rejected because a file will be written there.
      if (file.ExistsDirectory)
        throw new CommandExecutionException(string.Format("Specified {0} \"{1}\" is a directory. File name expected.", parameter.Name, file.FullPath));

      FileNameUtil.EnsureDirectoryExists(file, parameter.Name);
    }

    public static T GetValueSafe<T>(this IParameter<T> parameter, T defaultValue)
    {
      // Unset parameters fall back to the caller's default, so reading Value is avoided.
      return parameter.HasValue ? parameter.Value : defaultValue;
    }

    public static void ValidateAllFilesExist(this IParameter<IEnumerable<FileSystemPath>> parameter)
    {
      parameter.ValidateHasValue();
      // Stops at the first missing file and reports only that one.
      foreach (var file in parameter.Value)
      {
        if (!file.ExistsFile)
          throw new CommandExecutionException(string.Format("{0}: file does not exist: {1}", parameter.Name, file.FullPath));
      }
    }

    public static void IfHasValue<T>(this IParameter<T> parameter, Action<T> callback)
    {
      // Parsing or conversion errors inside the callback are reported against this parameter's
      // name.
      if (parameter.HasValue)
        Apply(parameter.Name, () => callback(parameter.Value));
    }

    public static TOut Apply<TOut>(string parameterName, Func<TOut> callback)
    {
      try
      {
        return callback();
      }
      catch (ValidationException)
      {
        throw;
      }
      catch (CommandExecutionException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new ValidationException(string.Format("Incorrect '{0}' value", parameterName), e);
      }
    }

    public static void Apply(string parameterName, Action callback)
    {
      // The dummy result lets the action form reuse the same exception mapping.
      Apply<int>(parameterName, () =>
      {
        callback();
        return 1;
      });
    }
  }
}
