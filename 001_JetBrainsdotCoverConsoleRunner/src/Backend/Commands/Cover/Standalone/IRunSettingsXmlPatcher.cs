/*
 * Patches a run settings XML document for a target executable and its parsed arguments, returning
 * whether it applied, and reports native image compatibility with an explanation.
 */
using System.Xml;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal interface IRunSettingsXmlPatcher
  {
    bool TryPatch(
      [NotNull] FileSystemPath targetExecutable,
      IParsedCommandLine parsedTargetArguments, FileSystemPath tempDir,
      [NotNull] XmlDocument runSettingsXml);

    bool IsCompatibleWithNativeImages(out string explanationText);
  }
}
