/*
 * Parameter names shared by the instance starters, and the prefix of the status line written once
 * an instance service is listening.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal static class InstanceConstants
  {
    public const string StartInstanceParameterName = "StartInstance";
    public const string StartInstanceTimeoutParameterName = "StartInstanceTimeout";
    public const string InstanceParameterName = "Instance";
    public const string InstanceStartedMessagePrefix = "Instance started and ready to accept commands";
  }
}
