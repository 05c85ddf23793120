using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Collections;
using JetBrains.Util;
using JetBrains.Util.Extension;
using Microsoft.VisualStudio.TestPlatform.Utilities;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal static class RunSettingsXmlPatcher
  {
    public const string MsFakesDataCollectorUri = "datacollector://microsoft/unittestisolation/1.0";
    public const string MsFakesDataCollectorTypeName = "Microsoft.VisualStudio.TraceCollector.UnitTestIsolationDataCollector, Microsoft.VisualStudio.TraceDataCollector";
    public const string MsTestSettingsError = "dotCover does not support legacy MSTest run settings";

    /// <summary>
    /// Adds a JetBrains in-process collector; each call appends a new element, so calling twice
    /// gives duplicates.
    /// </summary>
    public static void AddInProcDataCollector(
      XmlDocument runSettingsXml,
      string dataCollectorTypeAssemblyQualifiedName,
      FileSystemPath dataCollectorAssemblyPath,
      bool parallelizationAllowed,
      IReadOnlyDictionary<string, string> dataCollectorParameters = null)
    {
      // Settings that enable legacy TestSettings are refused before the document is changed.
      if (InferRunSettingsHelper.IsTestSettingsEnabled(runSettingsXml.OuterXml))
      {
        throw new ApplicationException(MsTestSettingsError);
      }

      var inProcDataCollectors = GetOrCreateNode(runSettingsXml, runSettingsXml, "RunSettings/InProcDataCollectionRunSettings/InProcDataCollectors");

      // Created collector's configuration could looks like:
      //
      // <InProcDataCollector friendlyName="JetBrainsProfiler" uri="InProcDataCollector://JetBrains/JetBrainsProfiler/1.0" assemblyQualifiedName="JetBrains.DataCollection.TcpInProcDataCollector, ConsoleRunnerDeps" codebase="...\JetBrains.DataCollection.TcpInProcDataCollector.dll">
      //    <Configuration>
      //       <Port>58458</Port>
      //    </Configuration>
      // </InProcDataCollector>

      var jetBrainsInProcDataCollector = runSettingsXml.CreateElement("InProcDataCollector");
      inProcDataCollectors.AppendChild(jetBrainsInProcDataCollector);

      SetAttribute(runSettingsXml, jetBrainsInProcDataCollector, "friendlyName", "JetBrainsProfiler");
      SetAttribute(runSettingsXml, jetBrainsInProcDataCollector, "uri", "InProcDataCollector://JetBrains/JetBrainsProfiler/1.0");
      SetAttribute(runSettingsXml, jetBrainsInProcDataCollector, "assemblyQualifiedName", dataCollectorTypeAssemblyQualifiedName);
      SetAttribute(runSettingsXml, jetBrainsInProcDataCollector, "codebase", dataCollectorAssemblyPath.FullPath);

      var configurationElement = GetOrCreateNode(runSettingsXml, jetBrainsInProcDataCollector, "Configuration");
      if (dataCollectorParameters != null)
      {
        foreach (var (key, value) in dataCollectorParameters)
        {
          // Keys become element names, so each must be a valid XML name; duplicate keys become
          // repeated elements.
          var element = runSettingsXml.CreateElement(key);
          element.InnerText = value;
          configurationElement.AppendChild(element);
        }
      }

      // Both values are overwritten with "True" even if the user set them to False.
      if (!parallelizationAllowed)
      {
        // Force sequentially execution as we don't support handling parallelism for coverage collection
        // In case when tests are executed in parallel, we could get unexpected coverage information
        GetOrCreateNode(runSettingsXml, runSettingsXml, "RunSettings/RunConfiguration/CollectDataForEachTestSeparately").InnerText = "True";
        GetOrCreateNode(runSettingsXml, runSettingsXml, "RunSettings/RunConfiguration/DisableParallelization").InnerText = "True";
      }
    }

    /// <summary>
    /// Returns false and changes nothing when no collector carries the Fakes uri, compared ignoring
    /// case.
    /// </summary>
    public static bool PatchMsFakesDataCollectorIfNeeded(
      XmlDocument runSettingsXml,
      string collectorWrapperAssemblyQualifiedName,
      FileSystemPath collectorWrapperAssemblyPath)
    {
      var dataCollectors = TryGetNode(runSettingsXml, "RunSettings/DataCollectionRunSettings/DataCollectors");
      // Only the first matching collector is wrapped; other ones are left enabled.
      var msFakesDataCollector = dataCollectors?.SelectNodes("DataCollector")?
        .OfType<XmlElement>()
        .FirstOrDefault(node => string.Equals(node.GetAttribute("uri", string.Empty), MsFakesDataCollectorUri, StringComparison.OrdinalIgnoreCase));
      if (msFakesDataCollector == null)
      {
        return false;
      }

      // Disable original data collector
      msFakesDataCollector.SetAttribute("enabled", "false");

      // dotCover data collector's configuration preserves the original collector's configuration
      // and also includes data collector wrapper, as it's MsFakes-specific:
      //
      // <DataCollector uri="datacollector://JetBrains/FakesDataCollectorWrapper/1.0" friendlyName="JetBrainsProfiler_FakesDataCollectorWrapper" assemblyQualifiedName="JetBrains.DataCollection.FakesDataCollectorWrapper, ConsoleRunnerDeps">
      //    <Configuration>
      // ... Original Configuration ...
      //       <WrappedDataCollectorTypeName>Microsoft.VisualStudio.TraceCollector.UnitTestIsolationDataCollector, Microsoft.VisualStudio.TraceDataCollector</WrappedDataCollectorTypeName>
      //    </Configuration>
      // </DataCollector>
      //
      // Note: we can't specify a data collector wrapper in an assembly, because data collector
      // wrapper must be loaded by a hosting process's default assembly load context to allow
      // possible implicit casting of 3rd-party interfaces and log all actions to dotCover log.
      // To achive this, JetBrains.DataCollection.FakesDataCollectorWrapper, which is installed
      // into TestAdaptersPaths, is compiled and strong-named, so it could load
      // JetBrains.DataCollection.FakesDataCollectorWrapper.Impl to the default ALC. Not pretty,
      // but works.

      // Add new DataCollector

      var dotCoverDataCollector = runSettingsXml.CreateElement("DataCollector");
      // The original collector is kept but disabled, so it stays in the file.
      dataCollectors.AppendChild(dotCoverDataCollector);

      SetAttribute(runSettingsXml, dotCoverDataCollector, "uri", "datacollector://JetBrains/FakesDataCollectorWrapper/1.0");
      SetAttribute(runSettingsXml, dotCoverDataCollector, "friendlyName", "JetBrainsProfiler_FakesDataCollectorWrapper");
      SetAttribute(runSettingsXml, dotCoverDataCollector, "assemblyQualifiedName", collectorWrapperAssemblyQualifiedName);

      // Copy configuration to a new DataCollector

      var dotCoverConfigurationElement = GetOrCreateNode(runSettingsXml, dotCoverDataCollector, "Configuration");

      var msFakesConfigurationElement = TryGetNode(msFakesDataCollector, "Configuration");
      if (msFakesConfigurationElement != null /* may be optional */)
      {
        // Children are deep-cloned, so the original collector's configuration stays intact.
        foreach (XmlNode element in msFakesConfigurationElement.ChildNodes)
        {
          dotCoverConfigurationElement.AppendChild(element.CloneNode(true));
        }
      }

      var wrappedDataCollectorTypeElement = runSettingsXml.CreateElement("WrappedDataCollectorTypeName");
      wrappedDataCollectorTypeElement.InnerText = MsFakesDataCollectorTypeName;
      dotCoverConfigurationElement.AppendChild(wrappedDataCollectorTypeElement);

      // We should add path to dotCover's DataCollector, as MsFakesDataCollector works in the separate process
      var testAdaptersPaths = GetOrCreateNode(runSettingsXml, runSettingsXml, "RunSettings/RunConfiguration/TestAdaptersPaths");
      // An existing adapters path is kept and the wrapper's directory is appended after a ';'.
      if (StringUtil.IsNullOrEmpty(testAdaptersPaths.InnerText))
      {
        testAdaptersPaths.InnerText = collectorWrapperAssemblyPath.Directory.FullPath;
      }
      else
      {
        testAdaptersPaths.InnerText = testAdaptersPaths.InnerText + ";" + collectorWrapperAssemblyPath.Directory.FullPath;
      }

      return true;
    }

    private static void SetAttribute(XmlDocument document, XmlElement element, string attributeName, string attributeValue)
    {
      var attribute = document.CreateAttribute(attributeName);
      attribute.Value = attributeValue;
      // Append replaces an existing attribute of the same name rather than adding a second one.
      element.Attributes.Append(attribute);
    }

    // Trim is a bugfix to preserve parity with previous implementation

    private static XmlNode TryGetNode(XmlNode node, string path)
    {
      // Empty segments are dropped, so "a//b" and "/a/b" resolve like "a/b"; each segment is an
      // XPath step from the current node.
      foreach (var part in path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
      {
        var child = node.SelectSingleNode(part);
        if (child == null)
        {
          return null;
        }
        node = child;
      }

      return node;
    }

    /// <summary>
    /// Creates each missing segment in turn; existing nodes are reused, so repeated calls never
    /// duplicate a path.
    /// </summary>
    private static XmlNode GetOrCreateNode(XmlDocument document, XmlNode node, string path)
    {
      foreach (var part in path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
      {
        var child = node.SelectSingleNode(part);
        if (child == null)
        {
          child = document.CreateElement(part);
          node.AppendChild(child);
        }
        node = child;
      }

      return node;
    }
  }
}
