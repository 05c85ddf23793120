using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;

namespace JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors
{
  /// <summary>
  /// Data collector that vstest loads in place of the Microsoft Fakes collector and that hands its
  /// work on to the wrapped one, named by WrappedDataCollectorTypeName in its configuration.
  /// </summary>
  [DataCollectorFriendlyName("JetBrainsProfiler_FakesDataCollectorWrapper")]
  [DataCollectorTypeUri("datacollector://JetBrains/FakesDataCollectorWrapper/1.0")]
  public class MsFakesDataCollectorWrapper : DataCollector, ITestExecutionEnvironmentSpecifier
  {
    private DataCollector myWrapped;

    public override void Initialize(XmlElement configurationElement, DataCollectionEvents events,
      DataCollectionSink dataSink, DataCollectionLogger logger, DataCollectionEnvironmentContext environmentContext)
    {
      var typeName = configurationElement?["WrappedDataCollectorTypeName"]?.InnerText;
      myWrapped = (DataCollector) Activator.CreateInstance(Type.GetType(typeName, true));
      myWrapped.Initialize(configurationElement, events, dataSink, logger, environmentContext);
    }

    public IEnumerable<KeyValuePair<string, string>> GetTestExecutionEnvironmentVariables() =>
      (myWrapped as ITestExecutionEnvironmentSpecifier)?.GetTestExecutionEnvironmentVariables()
      ?? Enumerable.Empty<KeyValuePair<string, string>>();

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        myWrapped?.Dispose();
      base.Dispose(disposing);
    }
  }
}
