/*
 * Layers an XML configuration file over another bag. The constructor loads the root's child
 * elements as consumable entries keyed by element name. Each keyed lookup consumes the aliases
 * from both bags at once. If the inner bag matches, its entry is returned; otherwise the XML
 * elements form the entry. Non-keyed lookups go only to the inner bag, and unused-parameter
 * reporting covers both bags.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
    using System;
    using System.Xml;
    using JetBrains.Annotations;
    using JetBrains.Common.Util;
    using JetBrains.Util;

    internal class XmlParametersBag : IParametersBag
    {
        private readonly IParametersBag myInnerBag;
        private readonly KeyValueConsumableBag<XmlNode> myEntries = new KeyValueConsumableBag<XmlNode>();

        public XmlParametersBag([NotNull] IParametersBag innerBag, [NotNull] FileSystemPath xmlFile, [CanBeNull] ConsoleRunner.Backend.Commands.IMessageWriter messageWriter, [CanBeNull] PathConverter pathConverter)
        {
            if (xmlFile == null) throw new ArgumentNullException(nameof(xmlFile));
            myInnerBag = innerBag ?? throw new ArgumentNullException(nameof(innerBag));

            // A relative path is resolved against the current directory before the existence
            // check.
            if (!xmlFile.IsAbsolute)
                xmlFile = xmlFile.MakeAbsoluteBasedOn(FileSystemUtil.GetCurrentDirectory());

            if (!xmlFile.ExistsFile)
                throw new ValidationException("Configuration file is not found");

            var xmlFileDirectory = xmlFile.Directory;
            // An empty directory falls back to the current directory before it is handed to the
            // path converter.
            if (xmlFileDirectory.IsEmpty)
                xmlFileDirectory = FileSystemUtil.GetCurrentDirectory();

            // The path converter gets the file's directory before any entry is read from this bag.
            pathConverter?.SetXmlFileDirectory(xmlFileDirectory);

            var document = new XmlDocument();
            // A malformed file makes XmlDocument.Load throw XmlException, not ValidationException.
            document.Load(xmlFile.FullPath);

            var root = document.DocumentElement;
            if (root == null)
                throw new ValidationException("Incorrect configuration file format");

            // InnerText joins all the text content of the document, so element names and
            // attributes do not appear in this log.
            if(messageWriter != null)
                messageWriter.WriteInternalMessage("Configuration:\n"+document.InnerText);

            foreach (XmlNode node in root.ChildNodes)
            {
                // Only element nodes become entries; comments, processing instructions and text
                // between elements are skipped.
                if (node.NodeType == XmlNodeType.Element)
                    myEntries.Add(GetKey(node), node);
            }
        }

        private static string GetKey(XmlNode node) => node.Name;

        public IParametersBagEntry TryConsumeKeyed(params string[] keyAliases)
        {
            // Both lookups run unconditionally, so matching XML elements are marked consumed even
            // when the inner bag's entry wins. As a result, a key given in both places produces no
            // unused-parameter warning for the XML copy.
            var innerEntry = myInnerBag.TryConsumeKeyed(keyAliases);
            var entries = myEntries.TryConsume(keyAliases);
            if (innerEntry == null && entries.IsEmpty())
                return null;

            return innerEntry == null
                ? new XmlParametersBagEntry(entries)
                : innerEntry;
        }

        public string TryConsumeNextNonKeyed() => myInnerBag.TryConsumeNextNonKeyed();

        public void ReportUnusedParameters(ConsoleRunner.Backend.Commands.IMessageWriter messageWriter)
        {
            myInnerBag.ReportUnusedParameters(messageWriter);
            // Inner-bag leftovers are reported first, then each unconsumed XML element as a
            // warning.
            foreach (var unusedParameter in myEntries.GetNotConsumed())
                messageWriter.WriteStatusMessage(ConsoleRunner.Backend.Commands.Status.Warning, $"Not used xml parameter: '{unusedParameter}'");
        }
    }
}
