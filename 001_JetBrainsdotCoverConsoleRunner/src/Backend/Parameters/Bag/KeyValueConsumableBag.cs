/*
 * Stores keyed values under case-insensitive keys. TryConsume gathers the values for the given
 * aliases into a new map under the alias spelling passed in, then removes those keys, so a second
 * call for the same aliases finds nothing.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class KeyValueConsumableBag<TValue>
	{
		private readonly OneToListMap<string, TValue> myValues =
			new OneToListMap<string, TValue>(StringComparer.OrdinalIgnoreCase);

		[NotNull]
		public OneToListMap<string, TValue> TryConsume(params string[] keys)
		{
			var result = new OneToListMap<string, TValue>();
			foreach (var key in keys)
			{
				var values = myValues[key];
				foreach (var value in values)
					result.Add(key, value);
				
				myValues.RemoveKey(key);
			}

			return result;
		}

		public void MarkAllAsConsumed()
		{
			myValues.Clear();
		}

		[NotNull]
		public IEnumerable<string> GetNotConsumed()
		{
			return myValues.Keys;
		}

		public void Add(string key, TValue value)
		{
			myValues.Add(key, value);
		}
	}
}
