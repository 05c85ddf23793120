/*
 * Lets an XML-configured command take exactly one unnamed argument, stored under the subclass's
 * XmlArgumentName. For example, 'analyse cfg.xml' has one argument, so
 * GetSimplifiedArgumentNames(1) returns {"AnalyseXml"}. The processor then puts cfg.xml in the bag
 * under that key, unless the key was already given explicitly.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  /// <summary>
  /// Base implementation for XML-configurable commands.
  /// </summary>
  internal abstract class XmlConfigurableCommandDescriptor : BaseCommandDescriptor
  {
    protected XmlConfigurableCommandDescriptor(string name, string shortName, IHelpResource help)
      : base(name, shortName, help)
    { }

    protected abstract string XmlArgumentName { get; }

    public override bool AcceptsSimplifiedArguments(int argumentsNumber)
    {
      return argumentsNumber == 1;
    }

    public override string[] GetSimplifiedArgumentNames(int argumentsNumber)
    {
      if (!AcceptsSimplifiedArguments(argumentsNumber))
      {
        throw new ArgumentException("Specified arguments number is not supported")
          .AddData("Command name", () => Name)
          .AddData("Arguments number", () => argumentsNumber);
      }

      return new[] { XmlArgumentName };
    }
  }
}
