/*
 * Converts scope nodes by joining their ScopeEntry children's text with semicolons.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class ScopeXmlConverter : SimpleXmlParametersConverter
  {
    public ScopeXmlConverter() : base(CoverCommand.ScopeParameterNames, "ScopeEntry")
    {
    }
  }
}
