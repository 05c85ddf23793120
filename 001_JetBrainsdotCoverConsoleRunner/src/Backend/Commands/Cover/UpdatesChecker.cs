/*
 * Runs an update check unless the NoCheckForUpdates flag is set. The product identifier reported
 * is chosen by a flag on the execution context.
 */
using JetBrains.Common.Util;
using JetBrains.Common.Util.Updates;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class UpdatesChecker
  {
    public UpdatesChecker(CommandExecutionContext context, IParametersBag bag)
    {
      myContext = context;
      myNoCheckForUpdates = new BoolParameter(
        bag,
        "NoCheckForUpdates");
    }

    public void CheckIfAllowed()
    {
      // An absent flag counts as false, so the check runs by default.
      if (myNoCheckForUpdates.GetValueSafe(false))
      {
        return;
      }

      // The singleton console handler receives whatever the check finds.
      InstantUpdatesTracker.CheckForUpdates(
        myContext.IsRunningUnderTeamCity
          ? ProductDetails.DotCoverConsoleUnderTeamCity
          : ProductDetails.DotCoverConsole,
        ConsoleUpdatesHandler.Instance);
    }

    private readonly CommandExecutionContext myContext;
    private readonly IParameter<bool> myNoCheckForUpdates;
  }
}
