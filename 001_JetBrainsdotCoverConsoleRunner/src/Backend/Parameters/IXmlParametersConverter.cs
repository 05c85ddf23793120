using System.Collections.Generic;
using System.Xml;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  /// <summary>
  /// Maps named XML configuration nodes to the single string value stored in the parameters bag.
  /// </summary>
  internal interface IXmlParametersConverter
  {
    /// <summary>
    /// Returned simple nodes' names used for building
    /// the simplified string version.
    /// </summary>
    IEnumerable<string> TargetNodeNames { get; }

    /// <summary>
    /// Return a string consisting of simple nodes' values.
    /// </summary>
    /// <param name="node">Node to convert.</param>
    string Convert(XmlNode node);
  }
}
