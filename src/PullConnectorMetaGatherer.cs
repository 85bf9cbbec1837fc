/*
 * Reads the connector's XML resource embedded in its own assembly and mirrors its Import, Record
 * and Field elements as SystemImport, RecordAttributes and FieldAttributes objects. Each object
 * takes its element's id attribute, and they are nested and ordered as in the document.
 */
using System.IO;
using System.Xml;
using Realisable.Connectors;
using Realisable.Utils;

namespace ObviNo.Connectors45.Cisco
{
    /// <summary>
    /// Builds the meta document from the embedded PullMetaConnectorSource.xml: one SystemImport per
    /// Import element, each with its records and their fields.
    /// </summary>
    static class PullConnectorMetaGatherer
    {
        public static MetaDataDocument RetrieveMetaDocument()
        {
            XmlDocument source = new XmlDocument();
            using (Stream stream = ResourceHelper.GetEmbeddedResource(Constants.PULL_META_DOCUMENT, typeof(PullConnectorMetaGatherer).Assembly))
            {
                // Load reads the whole stream before it is disposed, so the XmlDocument can still
                // be walked after the using block.
                source.Load(stream);
            }

            MetaDataDocument metaDocument = new MetaDataDocument();
            // The absolute path takes only Import elements directly under a root named Imports;
            // any other root gives an empty document.
            foreach (XmlElement importElement in source.SelectNodes("/Imports/Import"))
            {
                SystemImport systemImport = new SystemImport() { Id = importElement.GetAttribute("id") };
                // Relative paths take direct children only, so a Record or Field nested any deeper
                // is skipped.
                foreach (XmlElement recordElement in importElement.SelectNodes("Record"))
                {
                    RecordAttributes record = new RecordAttributes() { Id = recordElement.GetAttribute("id") };
                    foreach (XmlElement fieldElement in recordElement.SelectNodes("Field"))
                    {
                        record.Fields.Add(new FieldAttributes() { Id = fieldElement.GetAttribute("id") });
                    }
                    systemImport.Records.Add(record);
                }
                metaDocument.Add(systemImport);
            }
            return metaDocument;
        }
    }
}
