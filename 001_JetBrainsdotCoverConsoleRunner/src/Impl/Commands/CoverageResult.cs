/*
 * XML-serializable result listing index files as an XML array.
 */
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  [XmlType]
  public sealed class CoverageResult
  {
    [XmlArray]
    public string[] IndexFiles { get; set; }
  }
}
