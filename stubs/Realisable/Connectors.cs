// Stand-in of the integration platform's Realisable.Connectors API: only the members the connector
// calls and fills, and what a platform reads of them.
using System.Collections.Generic;
using System.Drawing;
using Realisable.JobDefinition;
using Realisable.Utils.DTO;

namespace Realisable.Connectors
{
    public interface ICustomMetaExtender
    {
        Bitmap ConnectorBitmap { get; }
        SystemConnectorDTO ConnectorSettings { get; set; }
        List<string> CustomFieldAttributes { get; }
        List<string> CustomRecordAttributes { get; }
        string ImportType { get; set; }
        MetaDataDocument MetaDataDocument { get; }
        List<SystemImport> PermittedImports { get; }
        string PrettifiedConnectorName(string language);
    }

    public interface ICustomReader
    {
        IList<ReaderOption> GetReaderOptions(string language);
        void ValidateSettings(TransformDefinition transformDefinition, IList<ReaderOption> options, string[] optionValues);
    }

    /// <summary>
    /// An option the platform asks for when the reader is set up; its value is stored in the
    /// transform's options under Id.
    /// </summary>
    public class ReaderOption
    {
        public ReaderOption(string id, string description)
        {
            Id = id;
            Description = description;
        }

        public string Id { get; }
        public string Description { get; }
    }

    /// <summary>
    /// The imports a connector offers.
    /// </summary>
    public class MetaDataDocument : List<SystemImport>
    {
    }

    public class SystemImport
    {
        public string Id { get; set; }
        public List<RecordAttributes> Records { get; } = new List<RecordAttributes>();
    }

    public class RecordAttributes
    {
        public string Id { get; set; }
        public List<FieldAttributes> Fields { get; } = new List<FieldAttributes>();
    }

    public class FieldAttributes
    {
        public string Id { get; set; }
    }
}
