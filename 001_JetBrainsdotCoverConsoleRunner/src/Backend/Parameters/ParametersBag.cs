/*
 * Stores named parameter values, each with its origin, under lowercased keys so lookups ignore
 * case. It also keeps an ordered list of positional values. The spelling from the last SetValue of
 * a key is what ForEachEntry reports.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  public class ParametersBag
  {
    private readonly IDictionary<string, ParametersBagEntry> myEntries = new Dictionary<string, ParametersBagEntry>();
    public readonly IList<string> NonKeyedValues = new List<string>();

    public bool TryGetValue(string key, out string value, out ParameterOrigin origin)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      ParametersBagEntry entry;
      // A missing key yields a null value, CommandLine origin and false, so callers must check the
      // return value rather than the origin.
      if (!myEntries.TryGetValue(key.ToLower(), out entry))
      {
        value = null;
        origin = ParameterOrigin.CommandLine;
        return false;
      }

      value = entry.Value;
      origin = entry.Origin;
      return true;
    }

    public void SetValue(string key, string value, ParameterOrigin origin)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      // This replaces the whole entry, origin included. SetValue("Output", ...) followed by
      // SetValue("OUTPUT", ...) leaves one entry, keyed "OUTPUT".
      myEntries[key.ToLower()] = new ParametersBagEntry {Key = key, Value = value, Origin = origin};
    }

    public void ForEachEntry(Action<string, string, ParameterOrigin> action)
    {
      // Dictionary enumeration order is not guaranteed, so entries may not come back in insertion
      // order.
      foreach (var entry in myEntries.Values)
      {
        action(entry.Key, entry.Value, entry.Origin);
      }
    }

    private class ParametersBagEntry
    {
      public string Key { get; set; }
      public string Value { get; set; }
      public ParameterOrigin Origin { get; set; }
    }
  }
}
