using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace JetBrains.dotCover.Snapshot
{
  /// <summary>
  /// A coverage snapshot, and its file: plain XML, one file per snapshot.
  /// <code>
  /// &lt;dotCoverSnapshot version="1"&gt;
  ///   &lt;module name="Sample" file="/abs/Sample.exe"&gt;            assembly simple name and file
  ///     &lt;type name="Sample.Program"&gt;                           namespace-qualified, nested with '.'
  ///       &lt;method name="Main (string[])" token="100663300" file="/abs/Program.cs"&gt;
  ///         &lt;statement offset="0" line="13" column="5" hits="1"/&gt;   IL offset, source position, hit count
  ///   &lt;test name="SampleTests.ProgramTests.Square"/&gt;               a test that ran in the covered processes
  /// </code>
  /// A zipped snapshot (see the zip command) is a zip archive whose one entry is that file; it is read
  /// wherever a plain one is.
  /// A method is known by its module's name and its metadata token, a statement by its method and IL
  /// offset. Code that did not run is present with hits="0"; code left out by filters is absent.
  /// </summary>
  public sealed class CoverageSnapshotFile
  {
    public const string RootName = "dotCoverSnapshot";

    private readonly Dictionary<string, SnapshotModule> myModules = new Dictionary<string, SnapshotModule>();

    public List<SnapshotModule> Modules { get; } = new List<SnapshotModule>();

    /// <summary>The tests that ran, each once, in the order first seen; their coverage is not told apart.</summary>
    public List<string> Tests { get; } = new List<string>();

    public void AddTest(string name)
    {
      if (!Tests.Contains(name))
        Tests.Add(name);
    }

    public SnapshotModule GetOrAddModule(string name, string file)
    {
      if (!myModules.TryGetValue(name, out var module))
      {
        myModules[name] = module = new SnapshotModule(name, file);
        Modules.Add(module);
      }
      return module;
    }

    public bool HasModule(string name) => myModules.ContainsKey(name);

    /// <summary>Adds the other snapshot's code and tests: hits of a statement in both are summed.</summary>
    public void MergeFrom(CoverageSnapshotFile other)
    {
      other.Tests.ForEach(AddTest);
      foreach (var module in other.Modules)
      {
        var target = GetOrAddModule(module.Name, module.File);
        foreach (var type in module.Types)
        foreach (var method in type.Methods)
        foreach (var statement in method.Statements)
          target.GetOrAddMethod(type.Name, method.Name, method.Token, method.File).AddHits(statement);
      }
    }

    public static bool IsSnapshotFile(string path)
    {
      try
      {
        using (var stream = OpenRead(path))
        using (var reader = XmlReader.Create(stream))
          return reader.MoveToContent() == XmlNodeType.Element && reader.Name == RootName;
      }
      catch (XmlException) { return false; }
      catch (IOException) { return false; }
      catch (InvalidDataException) { return false; }
    }

    /// <summary>The snapshot's XML: the file itself, or the first entry of a zip archive.</summary>
    public static Stream OpenRead(string path)
    {
      var file = File.OpenRead(path);
      var header = new byte[4];
      var isZip = file.Read(header, 0, 4) == 4 && header[0] == 'P' && header[1] == 'K' && header[2] == 3 && header[3] == 4;
      file.Position = 0;
      if (!isZip)
        return file;
      using (file)
      using (var zip = new ZipArchive(file, ZipArchiveMode.Read))
      {
        var entry = zip.Entries.FirstOrDefault() ?? throw new InvalidDataException($"'{path}' is an empty zip archive");
        var data = new MemoryStream();
        using (var stream = entry.Open())
          stream.CopyTo(data);
        data.Position = 0;
        return data;
      }
    }

    public static CoverageSnapshotFile Load(string path)
    {
      XElement root;
      using (var stream = OpenRead(path))
        root = XDocument.Load(stream).Root;
      if (root?.Name != RootName)
        throw new InvalidDataException($"'{path}' is not a coverage snapshot");
      var snapshot = new CoverageSnapshotFile();
      foreach (var m in root.Elements("module"))
      {
        var module = snapshot.GetOrAddModule((string) m.Attribute("name"), (string) m.Attribute("file"));
        foreach (var t in m.Elements("type"))
        {
          module.GetOrAddType((string) t.Attribute("name"));
          foreach (var e in t.Elements("method"))
          {
            var method = module.GetOrAddMethod((string) t.Attribute("name"), (string) e.Attribute("name"),
              (int) e.Attribute("token"), (string) e.Attribute("file"));
            foreach (var s in e.Elements("statement"))
              method.AddHits(new SnapshotStatement((int) s.Attribute("offset"), (int) s.Attribute("line"),
                (int) s.Attribute("column"), (long) s.Attribute("hits")));
          }
        }
      }
      foreach (var t in root.Elements("test"))
        snapshot.AddTest((string) t.Attribute("name"));
      return snapshot;
    }

    public void Save(string path)
    {
      var root = new XElement(RootName, new XAttribute("version", 1),
        Modules.Select(m => new XElement("module", new XAttribute("name", m.Name), new XAttribute("file", m.File ?? ""),
          m.Types.Select(t => new XElement("type", new XAttribute("name", t.Name),
            t.Methods.Select(e => new XElement("method", new XAttribute("name", e.Name), new XAttribute("token", e.Token),
              new XAttribute("file", e.File ?? ""),
              e.Statements.Select(s => new XElement("statement", new XAttribute("offset", s.Offset),
                new XAttribute("line", s.Line), new XAttribute("column", s.Column), new XAttribute("hits", s.Hits))))))))),
        Tests.Select(t => new XElement("test", new XAttribute("name", t))));
      new XDocument(root).Save(path);
    }
  }

  public sealed class SnapshotModule
  {
    private readonly Dictionary<string, SnapshotType> myTypes = new Dictionary<string, SnapshotType>();
    private readonly Dictionary<int, SnapshotMethod> myMethods = new Dictionary<int, SnapshotMethod>();

    public SnapshotModule(string name, string file)
    {
      Name = name;
      File = file;
    }

    public string Name { get; }
    public string File { get; }
    public List<SnapshotType> Types { get; } = new List<SnapshotType>();

    public SnapshotType GetOrAddType(string name)
    {
      if (!myTypes.TryGetValue(name, out var type))
      {
        myTypes[name] = type = new SnapshotType(name);
        Types.Add(type);
      }
      return type;
    }

    public SnapshotMethod GetOrAddMethod(string typeName, string name, int token, string file)
    {
      if (!myMethods.TryGetValue(token, out var method))
      {
        myMethods[token] = method = new SnapshotMethod(name, token, file);
        GetOrAddType(typeName).Methods.Add(method);
      }
      return method;
    }
  }

  public sealed class SnapshotType
  {
    public SnapshotType(string name) { Name = name; }

    public string Name { get; }
    public List<SnapshotMethod> Methods { get; } = new List<SnapshotMethod>();
  }

  public sealed class SnapshotMethod
  {
    public SnapshotMethod(string name, int token, string file)
    {
      Name = name;
      Token = token;
      File = file;
    }

    public string Name { get; }
    public int Token { get; }
    public string File { get; }
    public List<SnapshotStatement> Statements { get; } = new List<SnapshotStatement>();

    /// <summary>Adds the statement, or its hits to the statement already at its offset.</summary>
    public void AddHits(SnapshotStatement statement)
    {
      var known = Statements.FirstOrDefault(s => s.Offset == statement.Offset);
      if (known == null)
        Statements.Add(new SnapshotStatement(statement.Offset, statement.Line, statement.Column, statement.Hits));
      else
      {
        known.Hits += statement.Hits;
        // Mono gives column 0 for a method that never ran
        if (known.Column == 0)
          known.Column = statement.Column;
      }
    }
  }

  public sealed class SnapshotStatement
  {
    public SnapshotStatement(int offset, int line, int column, long hits)
    {
      Offset = offset;
      Line = line;
      Column = column;
      Hits = hits;
    }

    public int Offset { get; }
    public int Line { get; }
    public int Column { get; set; }
    public long Hits { get; set; }
  }
}
