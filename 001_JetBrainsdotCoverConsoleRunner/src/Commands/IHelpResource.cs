/*
 * Help text for a command in short and full form, plus sample XML.
 */
namespace JetBrains.dotCover.ConsoleRunner.Commands
{
  public interface IHelpResource
  {
    string ShortText { get; }

    string FullText { get; }

    string SampleXml { get; }
  }
}
