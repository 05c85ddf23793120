namespace JetBrains.dotCover.ConsoleRunner.Descriptor
{
  using JetBrains.Application;
  using JetBrains.Util;

  /// <summary>
  /// The light console runner application descriptor.
  /// </summary>
  internal class LightConsoleRunnerApplicationDescriptor : ApplicationDescriptorLite
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LightConsoleRunnerApplicationDescriptor"/> class.
    /// </summary>
    public LightConsoleRunnerApplicationDescriptor()
      : this(EmptyArray<string>.Instance)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LightConsoleRunnerApplicationDescriptor"/> class.
    /// </summary>
    public LightConsoleRunnerApplicationDescriptor(string[] args)
      : base(
        "JetBrains.dotCover.ConsoleRunner",
        typeof (LightConsoleRunnerApplicationDescriptor).Assembly,
        "JetBrains.dotCover.ConsoleRunner.Resources.ConsoleRunnerAllAssemblies.xml",
        descriptor =>
          {
            // Builds the same shell with the same "Common" configuration as the full descriptor;
            // keep the two in step.
            var shell = new ConsoleRunnerShell(
              descriptor,
              new[] {descriptor.AllAssembliesXml.ParseAssemblyConfiguration("Common")});
            shell.Startup();
            return shell;
          },
        new CommandLine(args))
    {
    }
  }
}
