/*
 * Stores string parameters and the origin of each in two dictionaries keyed by the lower-cased
 * name, so lookups ignore letter case. Writes go through SetValue, which editable views call with
 * their bound origin.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Parameters
{
  internal class ParametersBag : IParametersBag
  {
    private readonly IDictionary<string, string> myOrigins = new Dictionary<string, string>();
    private readonly IDictionary<string, string> myValues = new Dictionary<string, string>();

    #region IParametersBag Members

    public bool ContainsKey(string key)
    {
      return myValues.ContainsKey(ConvertKey(key));
    }

    public string GetValue(string key)
    {
      // A missing key throws KeyNotFoundException, so check ContainsKey or use the extension
      // helpers first.
      return myValues[ConvertKey(key)];
    }

    public string GetOrigin(string key)
    {
      return myOrigins[ConvertKey(key)];
    }

    public IEditableParametersBag GetEditableBag(string origin)
    {
      return new EditableParametersBag(this, origin);
    }

    public IDictionary<string, string> ToValueDictionary()
    {
      // Returns a copy with lower-cased keys; changing it does not affect the bag.
      return new Dictionary<string, string>(myValues);
    }

    #endregion

    internal void SetValue(string key, string value, string origin)
    {
      // Example: SetValue("Output", "a.zip", "cmd") stores the value under output, so
      // ContainsKey("OUTPUT") returns true.
      var convertedKey = ConvertKey(key);
      myValues[convertedKey] = value;
      myOrigins[convertedKey] = origin;
    }

    private static string ConvertKey([NotNull] string key)
    {
      if (key == null) throw new ArgumentNullException("key");
      return key.ToLower();
    }
  }
}
