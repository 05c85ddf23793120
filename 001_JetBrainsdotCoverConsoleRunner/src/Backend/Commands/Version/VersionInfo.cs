/*
 * XML payload written by VersionCommand: one Version element holding the product version.
 */
using System.Xml.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Version
{
    [XmlType]
    public class VersionInfo
    {
        [XmlElement]
        public string Version { get; set; }
    }
}
