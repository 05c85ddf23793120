// Stand-in for the vendor's build-time zone validation, which the files' build steps feed. Nothing
// runs these steps here.
using System;
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Build
{
  [AttributeUsage(AttributeTargets.Method)] public sealed class BuildStepAttribute : Attribute { }
}

namespace JetBrains.Application.BuildScript.Solution
{
  /// <summary>All assemblies of the product, as a build step gets them.</summary>
  public sealed class AllAssembliesOnEverything { }
}

namespace JetBrains.Application.Build.Validation
{
  public static class ZonesValidationResult
  {
    /// <summary>Tells the validation not to report a missing requirement on the zone.</summary>
    public sealed class SuppressMissingRequirementValidation
    {
      private SuppressMissingRequirementValidation() { }

      public static SuppressMissingRequirementValidation Create<TZone>() where TZone : IZone =>
        new SuppressMissingRequirementValidation();
    }
  }
}
