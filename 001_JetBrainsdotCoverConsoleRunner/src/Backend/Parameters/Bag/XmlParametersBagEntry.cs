/*
 * XML nodes consumed for one parameter, grouped by the alias they were found under. The
 * constructor rejects an empty map, and Keys lists each alias once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class XmlParametersBagEntry : IParametersBagEntry
	{
		private readonly OneToListMap<string, XmlNode> myData;

		public XmlParametersBagEntry(OneToListMap<string, XmlNode> data)
		{
			myData = data;

			if (myData.Count == 0)
				throw new ArgumentException("Collection cannot be empty");
		}

		public ParameterOrigin Origin => ParameterOrigin.Xml;

		public IEnumerable<string> Keys => myData.Keys.Distinct();

		public IEnumerable<XmlNode> GetValues(string key)
        {
			return myData[key];
		}
	}
}
