/*
 * First-in, first-out store of positional values. Each TryConsume removes and returns the oldest
 * value, and returns false with a default value once the store is empty. GetNotConsumed returns an
 * array copy of what remains.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class ConsumableBag<TValue>
	{
		private readonly LinkedList<TValue> myValues = new LinkedList<TValue>();

		public void Add(TValue value)
		{
			myValues.AddLast(value);
		}

		public bool TryConsume(out TValue value)
		{
			value = default(TValue);
			
			if (myValues.IsEmpty())
				return false;

			value = myValues.First.Value;
			myValues.RemoveFirst();
			return true;
		}

		public void MarkAllAsConsumed()
		{
			myValues.Clear();
		}

		public IEnumerable<TValue> GetNotConsumed()
		{
			return myValues.ToArray();
		}
	}
}
