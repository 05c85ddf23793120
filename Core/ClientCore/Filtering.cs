using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ClientCore.Filtering.Model.Interface
{
  /// <summary>Assemblies of the runtime itself, left out of coverage by default.</summary>
  public interface ISystemModuleFiltersProvider
  {
    IEnumerable<string> GetExcludeModuleMasks();
  }

  /// <summary>Attributes that mark code a person did not write or asked to leave out.</summary>
  public interface IGeneratedCodeFiltersProvider
  {
    IEnumerable<AttributeFilter> GetAttributeFilters();
  }

  /// <summary>Also the test platform's hosts (testhost*) and the console runner's data collector, which run in covered test hosts.</summary>
  public class SystemModuleFiltersProvider : ISystemModuleFiltersProvider
  {
    public IEnumerable<string> GetExcludeModuleMasks() =>
      new[] { "mscorlib", "System", "System.*", "Microsoft.*", "Mono.*", "netstandard", "testhost*", "JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors" };
  }

  public class GeneratedCodeFiltersProvider : IGeneratedCodeFiltersProvider
  {
    public IEnumerable<AttributeFilter> GetAttributeFilters() => new[]
    {
      new AttributeFilter("System.CodeDom.Compiler.GeneratedCodeAttribute", true),
      new AttributeFilter("System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute", true)
    };
  }
}
