/*
 * Help text for a command: a required short text, an optional full text and a required sample XML.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  internal interface IHelpResource
  {
    [NotNull]
    string ShortText { get; }
    
    [CanBeNull]
    string FullText { get; }

    [NotNull]
    string SampleXml { get; }
  }
}
