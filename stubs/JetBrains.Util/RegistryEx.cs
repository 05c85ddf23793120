// Stand-in for the vendor's Windows registry helpers: reads a string value from one view of a
// hive. Only reached on Windows.
using System;
using Microsoft.Win32;

namespace JetBrains.Util
{
  public enum OnError
  {
    Ignore
  }
}

namespace JetBrains.Util.Interop
{
  public static class RegistryEx
  {
    public sealed class RegistryHiveAccess
    {
      private readonly RegistryHive myHive;
      private readonly RegistryView myView;

      internal RegistryHiveAccess(RegistryHive hive, RegistryView view)
      {
        myHive = hive;
        myView = view;
      }

      public string GetStringValue(string keyPath, string valueName, OnError onError)
      {
        try
        {
          using (var root = RegistryKey.OpenBaseKey(myHive, myView))
          using (var key = root.OpenSubKey(keyPath))
            return key?.GetValue(valueName) as string;
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    private static RegistryHive HiveOf(RegistryKey key) =>
      key.Name.StartsWith("HKEY_CURRENT_USER", StringComparison.Ordinal) ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;

    public static RegistryHiveAccess InSystemNative(RegistryKey hive) =>
      new RegistryHiveAccess(HiveOf(hive), Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

    public static RegistryHiveAccess InWin32(RegistryKey hive) => new RegistryHiveAccess(HiveOf(hive), RegistryView.Registry32);
  }
}
