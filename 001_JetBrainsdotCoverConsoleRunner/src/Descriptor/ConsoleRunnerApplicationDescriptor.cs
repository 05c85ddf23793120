namespace JetBrains.dotCover.ConsoleRunner.Descriptor
{
  using System;
  using JetBrains.Annotations;
  using JetBrains.Application;
  using JetBrains.ComponentModel;
  using JetBrains.dotCover.ConsoleRunner.Runner;
  using JetBrains.dotCover.ShellBase;
  using JetBrains.Platform.dotCover.Util;
  using JetBrains.Util;

  /// <summary>
  /// The console runner application descriptor.
  /// </summary>
  internal class ConsoleRunnerApplicationDescriptor : DotCoverBaseApplicationDescriptor, IShellStarter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleRunnerApplicationDescriptor"/> class.
    /// </summary>
    /// <param name="args">Command-line parameters.</param>
    public ConsoleRunnerApplicationDescriptor([NotNull] string[] args)
    {
      if (args == null)
        throw new ArgumentNullException("args");

      // An empty argument array yields a command line with no options, used by the parameterless
      // constructor.
      CommandLine = new CommandLine(args);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleRunnerApplicationDescriptor"/> class.
    /// </summary>
    public ConsoleRunnerApplicationDescriptor()
      : this(EmptyArray<string>.Instance)
    {
    }

    /// <summary>
    /// Gets the all assemblies resource assembly.
    /// </summary>
    /// <value>
    /// The all assemblies resource assembly.
    /// </value>
    public override System.Reflection.Assembly
      AllAssembliesResourceAssembly
    {
      get { return typeof (ConsoleRunnerApplicationDescriptor).Assembly; }
    }

    /// <summary>
    /// Gets the all assemblies resource name.
    /// </summary>
    /// <value>
    /// The all assemblies resource name.
    /// </value>
    public override string AllAssembliesResourceName
    {
      // Must match the embedded resource name exactly, including the Resources folder namespace.
      get { return "JetBrains.dotCover.ConsoleRunner.Resources.ConsoleRunnerAllAssemblies.xml"; }
    }

    /// <summary>
    /// Gets the application descriptor.
    /// </summary>
    public IApplicationDescriptor ApplicationDescriptor
    {
      get { return this; }
    }

    /// <summary>
    /// Gets the command line of running console.
    /// </summary>
    /// <value>
    /// The command line.
    /// </value>
    public ICommandLine CommandLine { get; private set; }

    /// <summary>
    /// Gets the prduct registry key.
    /// </summary>
    /// <returns></returns>
    string IShellStarter.GetProductRegistryKey()
    {
      // The registry key is the software prefix followed by a backslash and the generic settings
      // suffix of this descriptor.
      return ShellBase.ProductRegistryKeyPrefix_Software +
             "\\" + ShellStarter.GetProductSettingsSuffix_Generic(this);
    }

    /// <summary>
    /// Creates the application shell on the application descriptor.
    /// </summary>
    /// <returns>The created shell.</returns>
    public Shell StartShell()
    {
      try
      {
        // Only one Shell may exist per process; the data callback records which shell type is
        // already running.
        if (Shell.HasInstance)
          throw new InvalidOperationException("Another Shell is already running.").AddData(
            "ShellType", () => Shell.Instance.GetType().AssemblyQualifiedName);

        var shell = new ConsoleRunnerShell(
          this, new[] {this.AllAssembliesXml.ParseAssemblyConfiguration("Common")});

        shell.Startup();

        // Startup is expected to register the shell as the global instance; otherwise the
        // components fetched later through Shell.Instance would be missing.
        if (!Shell.HasInstance)
          throw new InvalidOperationException(
            "After calling into the implementation, there still is no Shell running.");

        return shell;
      }
      catch (Exception ex)
      {
        // Every startup failure is rewrapped, with the original kept as the inner exception.
        throw new InvalidOperationException(
          string.Format("Failed to create the application shell on the application descriptor. {0}", ex.Message), ex);
      }
    }
  }
}
