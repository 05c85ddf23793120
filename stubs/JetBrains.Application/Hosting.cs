// Stand-in for the vendor's JetBrains.Application.Hosting command line: an argument that starts
// with '/', '-' or '--' is a key, its value after the first '=' or ':'; any other argument is a
// non-keyed parameter. Key names are compared ignoring case.
using System;
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Application.Hosting
{
  public interface ICommandLine
  {
    bool IsKeyDefined(string key);

    /// <summary>The key's value: empty for a key given without one, null for a key not given.</summary>
    string TryGetKeyValue(string key);
  }

  public interface IProductCommandLine : ICommandLine { }

  public interface IHostCommandLine : ICommandLine
  {
    FileSystemPath StartupDirectory { get; }

    IReadOnlyList<string> NonKeyedParameters { get; }
  }

  public class HostCommandLine : IHostCommandLine
  {
    private readonly Dictionary<string, string> myKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> myNonKeyedParameters = new List<string>();

    public HostCommandLine(FileSystemPath startupDirectory, string[] args)
    {
      StartupDirectory = startupDirectory;
      foreach (var arg in args ?? new string[0])
      {
        var prefixLength = arg.StartsWith("--") ? 2 : arg.StartsWith("/") || arg.StartsWith("-") ? 1 : 0;
        if (prefixLength == 0 || arg.Length == prefixLength)
        {
          myNonKeyedParameters.Add(arg);
          continue;
        }
        var key = arg.Substring(prefixLength);
        var separator = key.IndexOfAny(new[] { '=', ':' });
        if (separator < 0)
          myKeys[key] = string.Empty;
        else
          myKeys[key.Substring(0, separator)] = key.Substring(separator + 1);
      }
    }

    public FileSystemPath StartupDirectory { get; }

    public IReadOnlyList<string> NonKeyedParameters => myNonKeyedParameters;

    public bool IsKeyDefined(string key) => myKeys.ContainsKey(key);

    public string TryGetKeyValue(string key) => myKeys.TryGetValue(key, out var value) ? value : null;
  }
}
