namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  /// <summary>The server side of the instance's Rd channel, implemented by InstanceService.</summary>
  internal interface IDotCoverInstanceImpl : IDotCoverInstance
  {
  }
}
