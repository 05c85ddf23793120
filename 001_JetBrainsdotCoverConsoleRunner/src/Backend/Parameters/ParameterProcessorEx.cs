using System;
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  /// <summary>
  /// Validation helpers for parameters. Missing values raise ValidationException (exit -1); missing
  /// files or directories raise CommandExecutionException (exit -2).
  /// </summary>
  public static class ParameterProcessorEx
  {
    public static void ValidateExistsFile(this IParameter<FileSystemPath> processor)
    {
      if (!processor.Value.ExistsFile)
        throw new CommandExecutionException(string.Format("{0}: file does not exist: {1}", processor.Name, processor.Value.FullPath));
    }

    public static void ValidateExistsDirectory(this IParameter<FileSystemPath> processor)
    {
      if (!processor.Value.ExistsDirectory)
        throw new CommandExecutionException(string.Format("{0}: directory does not exist: {1}", processor.Name, processor.Value.FullPath));
    }

    public static void ValidateHasValue<T>(this IParameter<T> processor)
    {
      if (!processor.HasValue)
        throw new ValidationException(string.Format("'{0}' parameter is not specified", processor.Name));
    }

    public static void EnsureDirectoryExistsForFile(this IParameter<FileSystemPath> processor)
    {
      processor.ValidateHasValue();
      var file = processor.Value;

      // An existing directory at a file path is rejected before any parent directories are
      // created.
      if (file.ExistsDirectory)
        throw new CommandExecutionException(string.Format("Specified {0} \"{1}\" is a directory. File name expected.", processor.Name, file.FullPath));

      FileNameUtil.EnsureDirectoryExists(file, processor.Name);
    }

    public static T GetValueSafe<T>(this IParameter<T> processor, T defaultValue)
    {
      return processor.HasValue ? processor.Value : defaultValue;
    }

    /// <summary>
    /// Fails on the first missing file. An empty list passes.
    /// </summary>
    public static void ValidateAllFilesExist(this IParameter<IEnumerable<FileSystemPath>> processor)
    {
      processor.ValidateHasValue();
      foreach (var file in processor.Value)
      {
        if (!file.ExistsFile)
          throw new CommandExecutionException(string.Format("{0}: file does not exist: {1}", processor.Name, file.FullPath));
      }
    }

    public static void IfHasValue<T>(this IParameter<T> processor, Action<T> callback)
    {
      if (processor.HasValue)
        Apply(processor.Name, () => callback(processor.Value));
    }

    /// <summary>
    /// Wraps any other exception as an "Incorrect value" validation error with the cause attached.
    /// Validation and execution errors pass through unchanged.
    /// </summary>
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
      // The return value is discarded; it only lets the action reuse the Func overload.
      Apply<int>(parameterName, () =>
      {
        callback();
        return 1;
      });
    }
  }
}
