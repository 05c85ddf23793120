/*
 * Appends coverage data for assemblies in a user-given scope to an existing snapshot. The
 * constructor reads the scope parameter from the bag. Callers can test WantToComplementSnapshot
 * and then call Complement with the snapshot path and the filters. Complement resolves the
 * matching files through GetScopeAssemblies, logs progress, and hands the files to the snapshot
 * manager taken from the context's component container. It wraps any failure in
 * CommandExecutionException. A nested provider exposes the scope files and drops any that are not
 * existing files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class SnapshotComplementer
  {
    private readonly CommandExecutionContext myContext;
    private readonly AntPathPatternsParameter myScope;

    public SnapshotComplementer(CommandExecutionContext context, IParametersBag bag)
    {
      myContext = context;
      myScope = new ScopeParameter(bag, context.PathConverter);
    }

    /// <summary>
    /// This is true whenever a scope parameter was supplied, but Complement still does nothing if
    /// that scope matches no files.
    /// </summary>
    public bool WantToComplementSnapshot => myScope.HasValue;

    public void Complement(FileSystemPath source, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters)
    {
      var scopeAssemblies = GetScopeAssemblies();
      // An empty match list returns before any status message or manager call, so the snapshot is
      // left untouched. The count here includes paths that the provider later skips for not
      // existing.
      if (scopeAssemblies.Count == 0)
      {
        return;
      }

      myContext.MessageWriter.WriteStatusMessage(
        Status.Normal,
        "Appending coverage results with assemblies in the specified scope");

      try
      {
        var scopeInfoProvider = new SimpleSnapshotScopeInfoProvider(scopeAssemblies);
        var manager = myContext.ComponentContainer.GetComponent<ICoverageSnapshotManager>();
        manager.Complement(
          new FileSystemStorageDescriptor(source),
          scopeInfoProvider,
          coverageFilters.ToProfilerFilters(),
          attributeFilters.ToProfilerFilters(),
          NullProgressIndicator.Create());
      }
      catch (Exception e)
      {
        // An exception from building the provider, looking up the component or running the manager
        // is rethrown with the original as its inner exception, so the "finished" status message
        // is never written.
        throw new CommandExecutionException("Appending coverage results failed", e);
      }

      myContext.MessageWriter.WriteStatusMessage(
        Status.Normal,
        "Appending coverage results finished");
    }

    private IReadOnlyList<FileSystemPath> GetScopeAssemblies()
    {
      myContext.MessageWriter.WriteStatusMessage(
        Status.Normal, "Searching for assemblies included into the specified scope");

      var result = myScope.GetMatchingFiles();

      foreach (var file in result)
      {
        myContext.MessageWriter.WriteInternalMessage("Scope assembly: {0}", file);
      }

      // A count of 1 prints "1 assembly"; a count of 0 or 3 prints "0 assemblies" or "3
      // assemblies".
      myContext.MessageWriter.WriteStatusMessage(
        Status.Normal,
        $"The scope includes {result.Count} assembl{(result.Count == 1 ? "y" : "ies")}");

      return result;
    }


    private class SimpleSnapshotScopeInfoProvider : ISnapshotScopeInfoProvider
    {
      private readonly IEnumerable<FileSystemPath> myScopeAssemblies;

      public SimpleSnapshotScopeInfoProvider(IEnumerable<FileSystemPath> scopeAssemblies)
      {
        // Where is deferred, so ExistsFile is checked each time GetAssemblies is enumerated rather
        // than once at construction.
        myScopeAssemblies = scopeAssemblies
          .Where(file => file.ExistsFile);
      }

      public IEnumerable<FileSystemPath> GetAssemblies()
      {
        return myScopeAssemblies;
      }
    }
  }
}
