/*
 * Describes one coverage filter by module, class and function masks, each "*" until set,
 * serialized as a data contract.
 */
using System.Runtime.Serialization;
namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  [DataContract(Namespace = "")]
  sealed internal class FilterEntry
  {
    public FilterEntry()
    {
      ModuleMask = "*";
      ClassMask = "*";
      FunctionMask = "*";
    }

    [DataMember]
    public string ModuleMask { get; set;}

    [DataMember]
    public string ClassMask { get; set;}

    [DataMember]
    public string FunctionMask { get; set;}
  }
}
