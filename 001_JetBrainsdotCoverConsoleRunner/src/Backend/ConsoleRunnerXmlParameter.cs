/*
 * Reads an optional XML parameter file named by the next unkeyed argument and layers it over the
 * given bag. With no such argument, the bag is returned unchanged. Any failure while loading
 * becomes a ValidationException, which HandleExceptions reports with exit code -1.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class ConsoleRunnerXmlParameter
  {
    public static IParametersBag ReadXml(IParametersBag bag, PathConverter pathConverter, IMessageWriter messageWriter)
    {
      // Passing a null converter parses the token as a plain path, without converting it.
      var xmlFile = bag.TryConsumeNextNonKeyedPath(null);
      if (xmlFile.IsEmpty)
        return bag;
      if (!xmlFile.IsAbsolute)
        xmlFile = xmlFile.MakeAbsoluteBasedOn(FileSystemUtil.GetCurrentDirectory());
      try
      {
        return new XmlParametersBag(bag, xmlFile, messageWriter, pathConverter);
      }
      catch (Exception e)
      {
        throw new ValidationException("Failed to parse xml parameters", e);
      }
    }
  }
}
