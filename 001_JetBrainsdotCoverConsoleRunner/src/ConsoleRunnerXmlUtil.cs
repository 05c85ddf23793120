/*
 * Reads and writes command parameter objects as XML files with XmlSerializer. Missing files, parse
 * errors and I/O errors are logged through the ILogger and reported as a false return. Only null
 * arguments throw.
 */
using System;
using System.Xml.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Logger;

namespace JetBrains.dotCover.ConsoleRunner
{
  public static class ConsoleRunnerXmlUtil
  {
    public static bool ReadSource<T>([NotNull] string fileName, out T source, [NotNull] ILogger logger)
    {
      if (fileName == null)
        throw new ArgumentNullException("fileName");
      if (logger == null)
        throw new ArgumentNullException("logger");

      // The out value must be set before any return, so callers get default(T) (null for classes)
      // whenever false comes back.
      source = default(T);

      // A missing file gets its own error kind, separate from the read failures caught below.
      if (!System.IO.File.Exists(fileName))
      {
        logger.LogError(ErrorKind.SourceFileDoesntExist,
                        string.Format("Specified source file '{0}' doesn't exist.", fileName));
        return false;
      }

      try
      {
        var serializer = new XmlSerializer(typeof (T));
        using (var sr = new System.IO.StreamReader(fileName))
        {
          // Malformed XML, or a root element that does not match T, throws here and is logged by
          // the catch below.
          source = (T) serializer.Deserialize(sr);
          return true;
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ErrorKind.FailedToReadSourceFile,
                        string.Format("Failed to read source file '{0}'. {1}", fileName, ex.Message));
        return false;
      }
    }

    public static bool WriteResult<T>([NotNull] string fileName, T result, [NotNull] ILogger logger)
    {
      if (fileName == null)
        throw new ArgumentNullException("fileName");
      if (logger == null)
        throw new ArgumentNullException("logger");

      try
      {
        var serializer = new XmlSerializer(typeof (T));
        // StreamWriter creates the file or overwrites an existing one.
        using (var sw = new System.IO.StreamWriter(fileName))
        {
          serializer.Serialize(sw, result);
          return true;
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ErrorKind.FailedToWriteResultingFile,
                        string.Format("Failed to write result to '{0}'. {1}", fileName, ex.Message));
        return false;
      }
    }
  }
}
