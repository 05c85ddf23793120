/*
 * Reads the NoCheckForUpdates flag when constructed. When CheckIfAllowed is called later, it
 * starts an update check unless that flag is set. The product identity passed to the update
 * tracker depends on whether the execution context reports running under TeamCity.
 */
#region

using JetBrains.Annotations;
using JetBrains.Common.Util.Updates;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover
{
  internal class UpdatesCheckingParameterProcessor
  {
    private readonly BoolParameter myNoCheckForUpdates;
    private readonly CommandExecutionContext myContext;

    public UpdatesCheckingParameterProcessor(CommandExecutionContext context, IParametersBag bag)
    {
      myContext = context;
      myNoCheckForUpdates = new BoolParameter(bag, false, "NoCheckForUpdates");
    }

    /// <summary>
    /// Returns without doing anything when the flag is set. Otherwise it hands the check to
    /// InstantUpdatesTracker with the console updates handler.
    /// </summary>
    public void CheckIfAllowed()
    {
      if (myNoCheckForUpdates.Value)
        return;

      var product = myContext.IsRunningUnderTeamCity ? ProductDetails.DotCoverConsoleUnderTeamCity : ProductDetails.DotCoverConsole;
      InstantUpdatesTracker.CheckForUpdates(product, ConsoleUpdatesHandler.Instance);
    }
  }
}
