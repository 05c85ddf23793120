using System;

namespace JetBrains.dotCover.Shared.BuildScript
{
  /// <summary>Constants fixed when the product is built.</summary>
  public static class DotCoverBuildConstants
  {
    public static readonly Version ProductVersion = new Version(1, 0, 0);

    /// <summary>A pre-release build stops working after <see cref="PreReleaseExpirationDate"/>.</summary>
    public const bool IsPreRelease = false;

    public static readonly DateTime PreReleaseExpirationDate = new DateTime(2000, 1, 1);
  }
}

namespace JetBrains.dotCover.Shared
{
  using JetBrains.dotCover.Shared.BuildScript;

  /// <summary>Whether this build may run: a release build always may, a pre-release one until it expires.</summary>
  public static class HardcodedTimeBomb
  {
    public static bool ProductIsAllowedToRun() =>
      !DotCoverBuildConstants.IsPreRelease || DateTime.Now <= DotCoverBuildConstants.PreReleaseExpirationDate;
  }
}

namespace JetBrains.dotCover.Shared.ConsoleTools
{
  using JetBrains.dotCover.Shared.BuildScript;

  /// <summary>The first two lines that every console entry point prints.</summary>
  public static class ConsoleGreeting
  {
    public static string Copyright => $"Copyright (c) 2009-{DateTime.Now.Year} JetBrains s.r.o. All rights reserved.";

    public static string GetGreeting(string entryPointName) =>
      $"JetBrains dotCover {entryPointName} {DotCoverBuildConstants.ProductVersion}";
  }
}
