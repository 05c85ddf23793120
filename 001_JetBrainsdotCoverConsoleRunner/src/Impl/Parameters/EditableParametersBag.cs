/*
 * A writable view over a ParametersBag, bound to one origin: reads pass straight through, and each
 * write is recorded with that origin. Several views with different origins can share one bag.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Parameters
{
  internal class EditableParametersBag : IEditableParametersBag
  {
    [NotNull] private readonly string myOrigin;
    [NotNull] private readonly ParametersBag myBag;

    public EditableParametersBag([NotNull] ParametersBag bag, [NotNull] string origin)
    {
      if (bag == null) throw new ArgumentNullException("bag");
      if (origin == null) throw new ArgumentNullException("origin");
      myBag = bag;
      myOrigin = origin;
    }

    public bool ContainsKey(string key)
    {
      return myBag.ContainsKey(key);
    }

    public string GetValue(string key)
    {
      return myBag.GetValue(key);
    }

    public string GetOrigin(string key)
    {
      return myBag.GetOrigin(key);
    }

    public IEditableParametersBag GetEditableBag(string origin)
    {
      // Returns a new view over the underlying bag rather than over this view, so origins never
      // nest.
      return myBag.GetEditableBag(origin);
    }

    public IDictionary<string, string> ToValueDictionary()
    {
      return myBag.ToValueDictionary();
    }

    public void SetValue(string key, string value)
    {
      // Overwrites any existing value and origin for the key.
      myBag.SetValue(key, value, myOrigin);
    }
  }
}
