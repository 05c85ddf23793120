namespace JetBrains.dotCover.ConsoleRunner.Descriptor
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml;
  using JetBrains.Annotations;
  using JetBrains.Application;
  using JetBrains.Application.Progress;
  using JetBrains.ComponentModel;
  using JetBrains.Util;

  /// <summary>
  /// The standard-set console runner shell.
  /// </summary>
  internal class ConsoleRunnerShell : ShellBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleRunnerShell"/> class.
    /// </summary>
    /// <param name="shellStarter">The shell starter.</param>
    /// <param name="assemblyConfigurations">The assembly configurations.</param>
    public ConsoleRunnerShell([NotNull] IShellStarter shellStarter,
      [NotNull] IList<AssemblyConfiguration> assemblyConfigurations)
      : base(shellStarter, assemblyConfigurations)
    {
    }

    /// <summary>
    /// Gets the invariant culture.
    /// </summary>
    /// <value>
    /// The host culture.
    /// </value>
    public override CultureInfo HostCulture
    {
      // The invariant culture keeps log dates and numbers the same regardless of the machine's
      // locale settings.
      get { return CultureInfo.InvariantCulture; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is internal mode.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is in internal mode; otherwise, <c>false</c>.
    /// </value>
    public override bool IsInInternalMode
    {
      get { return false; }
    }

    /// <summary>
    /// Gets the program configuration of the shell.
    /// </summary>
    public override ProgramConfigurations
      ProgramConfiguration
    {
      // Marks the shell as running from the command line.
      get { return ProgramConfigurations.COMMAND_LINE; }
    }

    /// <summary>
    /// Starts the application shell.
    /// </summary>
    public override void Startup()
    {
      base.Startup();

      // Components are created under the write lock so that initialization does not race with
      // readers.
      using (WriteLockCookie.Create())
        InitializeComponents();
    }

    /// <summary>
    /// Called from <see cref="M:JetBrains.Application.ShellBase.OnSetup"/>, in the loading of the settings xml bag, after the <see cref="T:JetBrains.Application.IFileBasedXmlBagHosted"/> objects are deserialized.
    /// </summary>
    /// <param name="funcDeserializeXmlBag">Defines functions to be called when the xml bag is deserializing.</param>
    protected override void OnLoadSettingsXmlBag(Action<XmlDocument, XmlExternalizationScope> funcDeserializeXmlBag)
    {
    }

    /// <summary>
    /// Called from <see cref="M:JetBrains.Application.ShellBase.OnShutdown"/>, in the saving of the settings xml bag, after all <see cref="T:JetBrains.ComponentModel.Settings"/>' have been externalized into it.
    /// </summary>
    /// <param name="funcSerializeXmlBag">A function, which re-serializes into the xml bag the externalizable to the specified <see cref="T:JetBrains.ComponentModel.XmlExternalizationScope" />.</param>
    protected override void OnSaveSettingsXmlBag(Func<XmlDocument, XmlExternalizationScope, bool> funcSerializeXmlBag)
    {
    }
  }
}
