/*
 * A build-time step that tells zone validation not to report a missing requirement on the unit
 * testing zone.
 */
using JetBrains.Application.Build.Validation;
using JetBrains.ReSharper.UnitTestFramework;
using ZonesValidationResult = JetBrains.Application.Build.Validation.ZonesValidationResult;
using AllAssembliesOnEverything = JetBrains.Application.BuildScript.Solution.AllAssembliesOnEverything;
using BuildStepAttribute = JetBrains.Build.BuildStepAttribute;

namespace JetBrains.dotCover.RemoteCoverageServer.Properties
{
    public class SuppressMissingUnitTestingZoneRequirement
    {
        /// <summary>
        /// Marked as a build step, so the build framework invokes it and collects the returned
        /// suppression.
        /// </summary>
        [BuildStep]
        public static ZonesValidationResult.SuppressMissingRequirementValidation Suppress(AllAssembliesOnEverything allAssemblies)
        {
            // The type argument names IUnitTestingZone as the zone whose missing requirement is
            // suppressed.
            return ZonesValidationResult.SuppressMissingRequirementValidation.Create<IUnitTestingZone>();
        }
    }
}
