using System;
using System.Linq;
using System.Xml.Linq;

namespace JetBrains.dotCover.Snapshot
{
  /// <summary>
  /// Reads the XML of Mono's coverage profiler: &lt;assembly name filename&gt; for each loaded assembly,
  /// &lt;method assembly class name filename token&gt; holding &lt;statement offset counter line column&gt;
  /// (counter = hits, 0 for code that did not run).
  /// </summary>
  public static class MonoCoverageReader
  {
    /// <summary>Adds the methods that the filter lets in to the snapshot; returns the process's .exe assembly, or null.</summary>
    public static string Read(string file, SnapshotFilter filter, CoverageSnapshotFile snapshot)
    {
      var root = XDocument.Load(file).Root;
      var assemblies = root.Elements("assembly")
        .GroupBy(a => (string) a.Attribute("name"))
        .ToDictionary(g => g.Key, g => (string) g.First().Attribute("filename"));
      foreach (var m in root.Elements("method"))
      {
        var statements = m.Elements("statement").ToList();
        string module = (string) m.Attribute("assembly"), type = (string) m.Attribute("class"), name = (string) m.Attribute("name");
        int token = (int) m.Attribute("token");
        assemblies.TryGetValue(module, out var moduleFile);
        if (statements.Count == 0 || !filter.Includes(module, moduleFile, type, name, token))
          continue;
        var method = snapshot.GetOrAddModule(module, moduleFile).GetOrAddMethod(type, name, token, (string) m.Attribute("filename"));
        foreach (var s in statements)
          method.AddHits(new SnapshotStatement((int) s.Attribute("offset"), (int) s.Attribute("line"),
            (int) s.Attribute("column"), (long) s.Attribute("counter")));
      }
      return assemblies.Values.FirstOrDefault(f => f != null && f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
    }
  }
}
