/*
 * Extension helpers copy one setting from a parameters bag into a parameter holder, along with the
 * origin the bag records for it. Each helper takes candidate keys and uses only the first one, in
 * the given order, that the bag contains. If none is present, the target keeps its current value
 * and origin. Boolean and filter values are converted here, and any conversion failure is rethrown
 * as BagParserException carrying only the original exception's message.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal static class BagParamsParserUtil
  {
    public static void SetStringValueIfExists([NotNull]this IParameterValue<string> parameterValue,
      [NotNull]IParametersBag bag, params string[] keys)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (bag == null) throw new ArgumentNullException("bag");

      // Keys are tried in order, so an earlier name takes priority over later aliases. The raw
      // string is stored untrimmed.
      var presentKey = keys.FirstOrDefault(bag.ContainsKey);
      if (presentKey != null)
        parameterValue.SetValue(bag.GetValue(presentKey), bag.GetOrigin(presentKey));
    }

    public static void AddMultipleStringValuesIfExist(
      [NotNull]this System.Collections.Generic.IList<IParameterValue<string>> parameterValues,
      [NotNull]IParametersBag bag, params string[] keys)
    {
      if (parameterValues == null) throw new ArgumentNullException("parameterValues");
      if (bag == null) throw new ArgumentNullException("bag");

      // Nothing is cleared here: items for the found key are appended to whatever the list already
      // holds.
      var presentKey = keys.FirstOrDefault(bag.ContainsKey);
      if (presentKey == null)
        return;

      var origin = bag.GetOrigin(presentKey);
      // Example: "a; b;;c" yields "a", "b" and "c". Empty pieces are skipped before trimming, so a
      // piece of only spaces is added as an empty string.
      var values = bag.GetValue(presentKey).Split(';');
      foreach (var value in values)
      {
        if (string.IsNullOrEmpty(value))
          continue;

        parameterValues.Add(new ParameterValue<string>(value.Trim(), origin));
      }
    }

    public static void SetBoolValueIfExists([NotNull]this IParameterValue<bool> parameterValue,
      [NotNull]IParametersBag bag, params string[] keys)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (bag == null) throw new ArgumentNullException("bag");

      var presentKey = keys.FirstOrDefault(bag.ContainsKey);
      if (presentKey == null)
        return;

      try
      {
        // Convert.ToBoolean accepts only "true" or "false". Any other text, such as "1" or "yes",
        // throws and is rewrapped below.
        var value = Convert.ToBoolean(bag.GetValue(presentKey).ToLower());
        parameterValue.SetValue(value, bag.GetOrigin(presentKey));
      }
      catch (Exception e)
      {
        throw new BagParserException("Failed to parse boolean. "+e.Message);
      }
    }

    public static void SetCoverageFiltersValueIfExists([NotNull]this IParameterValue<CoverageFilters> parameterValue,
      [NotNull]IParametersBag bag, params string[] keys)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (bag == null) throw new ArgumentNullException("bag");

      var presentKey = keys.FirstOrDefault(bag.ContainsKey);
      if (presentKey == null)
        return;

      try
      {
        // Any exception from the filter grammar, such as ParsingException, surfaces as
        // BagParserException with the parser's message appended.
        var value = CoverageFiltersStringParser.Parse(bag.GetValue(presentKey));
        parameterValue.SetValue(value, bag.GetOrigin(presentKey));
      }
      catch (Exception e)
      {
        throw new BagParserException("Failed to parse coverage filters. "+e.Message);
      }
    }

    public class BagParserException : ApplicationException
    {
      public BagParserException(string message)
        : base(message)
      {
      }
    }
  }
}
