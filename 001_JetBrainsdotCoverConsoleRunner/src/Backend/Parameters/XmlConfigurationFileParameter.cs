/*
 * Path parameter for the XML configuration file, read from a non-keyed argument named
 * XmlConfigurationFile.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
	internal class XmlConfigurationFileParameter : NonKeyedPathParameter
	{
		public XmlConfigurationFileParameter(IParametersBag bag, PathConverter pathConverter) 
			: base ("XmlConfigurationFile", bag, pathConverter)
		{
		}
	}
}
