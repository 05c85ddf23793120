/*
 * Labels that record where a parameter value came from: default, XML file, command line or
 * descriptor.
 */
namespace JetBrains.dotCover.ConsoleRunner.Parameters
{
  public static class ValueOrigins
  {
    public const string Default = "default";
    public const string Xml = "xml";
    public const string CommandLine = "cmd";
    public const string Descriptor = "descr";
  }
}
