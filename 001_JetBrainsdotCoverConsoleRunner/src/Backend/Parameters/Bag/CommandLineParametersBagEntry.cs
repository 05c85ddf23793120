/*
 * Command-line values consumed for one parameter, grouped by the alias they were given under. The
 * constructor rejects an empty map, so an empty entry cannot be built, and Keys lists each alias
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class CommandLineParametersBagEntry : IParametersBagEntry
	{
		private readonly OneToListMap<string, string> myData;

		public CommandLineParametersBagEntry(OneToListMap<string, string> data)
		{
			myData = data;

			if (myData.Count == 0)
				throw new ArgumentException("Collection cannot be empty");
		}

		public ParameterOrigin Origin => ParameterOrigin.CommandLine;

		public IEnumerable<string> Keys => myData.Keys.Distinct();

		public IEnumerable<string> GetValues(string key)
        {
			return myData[key];
		}
	}
}
