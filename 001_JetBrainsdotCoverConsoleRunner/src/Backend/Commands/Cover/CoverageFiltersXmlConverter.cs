using System.Collections.Generic;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  /// <summary>
  /// Turns a filters XML node into the same serialized string that the command-line filters
  /// parameter accepts.
  /// </summary>
  public class CoverageFiltersXmlConverter : IXmlParametersConverter
  {
    #region IXmlParametersConverter Members

    /// <summary>
    /// Returned simple nodes' names used for building
    /// the simplified string version.
    /// </summary>
    public IEnumerable<string> TargetNodeNames
    {
      get { return CoverCommand.FiltersParameterNames; }
    }

    /// <summary>
    /// Return a string consisting of simple nodes' values.
    /// </summary>
    /// <param name="node">Node to convert.</param>
    public string Convert(XmlNode node)
    {
      return CoverageFiltersStringParser.Serialize(CoverageFiltersXmlParser.Parse(node));
    }

    #endregion
  }
}
