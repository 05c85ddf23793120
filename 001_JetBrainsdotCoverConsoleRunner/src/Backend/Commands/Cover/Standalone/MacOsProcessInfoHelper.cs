/*
 * Rebuilds a process's command line on macOS through sysctl. One query reads an argument count and
 * a second reads the raw argument area, which is then split on NUL bytes. Each query is made
 * twice: first with a null buffer so the kernel writes the needed size into lenPtr, then with a
 * buffer of that size. A non-zero return at any step, or any exception, gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal static class MacOsProcessInfoHelper
  {
    private const int CTL_KERN = 1;
    private const int KERN_PROCARGS = 38;
    private const int KERN_PROCARGS2 = 49;

    [DllImport("libc", SetLastError = true)]
    private static extern int sysctl(int[] name, int namelen, IntPtr oldp, ref IntPtr oldlenp, IntPtr newp, IntPtr newlen);

    public static string TryGetProcessCommandLineByPid(int pid)
    {
      try
      {
        var getArgumentsNumAddress = new[] {  CTL_KERN, KERN_PROCARGS2, pid };
        var getArgumentsAddress = new[] {  CTL_KERN, KERN_PROCARGS, pid };
        var lenPtr = IntPtr.Zero;
        if (sysctl(getArgumentsNumAddress, getArgumentsNumAddress.Length, IntPtr.Zero, ref lenPtr, IntPtr.Zero, IntPtr.Zero) != 0)
          return null;
        byte argumentsCount;
        var ptr = Marshal.AllocHGlobal(lenPtr);
        try
        {
          if (sysctl(getArgumentsNumAddress, getArgumentsNumAddress.Length, ptr, ref lenPtr, IntPtr.Zero, IntPtr.Zero) != 0)
            return null;
          argumentsCount = Marshal.ReadByte(ptr);
        }
        finally
        {
          Marshal.FreeHGlobal(ptr);
        }

        var arguments = new List<string>();
        if (sysctl(getArgumentsAddress, getArgumentsAddress.Length, IntPtr.Zero, ref lenPtr, IntPtr.Zero, IntPtr.Zero) != 0)
          return null;
        ptr = Marshal.AllocHGlobal(lenPtr);
        try
        {
          if (sysctl(getArgumentsAddress, getArgumentsAddress.Length, ptr, ref lenPtr, IntPtr.Zero, IntPtr.Zero) != 0)
            return null;
          var nextChars = new List<char>();

          // Runs of NUL bytes collapse: a string is emitted only when characters have built up, so
          // padding between or after arguments adds no empty entries. Each byte is cast straight
          // to char, so only single-byte characters come through unchanged.
          for (var index = 0; index < (long) lenPtr; index++)
          {
            var next = Marshal.ReadByte(ptr, index);
            if (next == 0)
            {
              if (nextChars.Count != 0)
              {
                arguments.Add(new string(nextChars.ToArray()));
                nextChars.Clear();
              }

              continue;
            }
            nextChars.Add((char) next);
          }
        }
        finally
        {
          Marshal.FreeHGlobal(ptr);
        }

        // The first string is skipped and the next argumentsCount strings are kept. For example, a
        // buffer "/bin/app\0app\0-v\0" with a count of 2 gives "app -v".
        return arguments.Skip(1).Take(argumentsCount)
          .Select(a => a.QuoteIfNeeded())
          .Join(" ");
      }
      catch (Exception e)
      {
        Logger.GetLogger(typeof(MacOsProcessInfoHelper)).LogExceptionSilently(e);
        return null;
      }
    }
  }
}
