/*
 * Folds a sequence into one value by calling func on batches. The first batch takes up to
 * maxItemsNumber source items, and each later batch takes the previous result plus up to
 * maxItemsNumber - 1 new items, so no call ever gets more than maxItemsNumber inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal static class ConvolutionUtil
  {
    public static T Convolve<T>([NotNull] IEnumerable<T> source, int maxItemsNumber, [NotNull] Func<IEnumerable<T>, int, int, bool, T> func)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      if (func == null)
        throw new ArgumentNullException("func");

      var sourceItems = source.ToArray();

      if (sourceItems.Length == 0)
        throw new ArgumentException("Source is empty");

      // With fewer than 2 items per batch, a later batch would have no room for a new item, so the
      // loop could never advance.
      if (maxItemsNumber < 2)
        throw new ArgumentException("Max items number should be at least 2");

      var firstStep = true;     // First step has more elements
      var intermediate = default(T);
      for (var i = 0; i < sourceItems.Length;)
      {
        var piece = new List<T>();

        if (!firstStep)
          piece.Add(intermediate);

        // For example, 12 items with a maximum of 5 give calls over source indices 0-4, then 5-8,
        // then 9-11; the last of these has lastStep set.
        var pieceItemsNumber = firstStep ? maxItemsNumber : maxItemsNumber - 1;
        firstStep = false;

        int pieceLastIndex = Math.Min(i + pieceItemsNumber - 1, sourceItems.Length - 1);
        bool lastStep = pieceLastIndex == sourceItems.Length - 1;
        for (var j = i; j <= pieceLastIndex; j++)
          piece.Add(sourceItems[j]);

        // The indices passed to func cover only new source items, never the carried-over result.
        intermediate = func(piece, i, pieceLastIndex, lastStep);

        i = pieceLastIndex + 1;
      }

      return intermediate;
    }
  }
}
