/*
 * Data-contract holder for include and exclude filter entries; either array may be null.
 */
using System.Runtime.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  [DataContract(Namespace = "")]
  internal sealed class CoverageFilters
  {
    [DataMember]
    public FilterEntry[] IncludeFilters { get; set; }
    [DataMember]
    public FilterEntry[] ExcludeFilters { get; set; }
  }
}
