/*
 * Supplies design-time metadata for the Cisco reader: its display name, its icon, its reader
 * options and the list of importable types. That list comes from a meta document loaded when
 * connector settings are assigned, so PermittedImports can be read only after ConnectorSettings
 * has been set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Realisable.JobDefinition;
using Realisable.Utils;
using Realisable.Utils.DTO;
using Realisable.Connectors;
using Realisable.Resources;

namespace ObviNo.Connectors45.Cisco
{
    public class PullMetaExtender : ICustomMetaExtender, ICustomReader
    {
        private SystemConnectorDTO _connectorSettings;
        private MetaDataDocument _metaDocument;
        private string _currentImportId;

        public Bitmap ConnectorBitmap
        {
            // Each read loads the embedded icon and returns a new Bitmap, which the caller owns.
            get { return new Bitmap(ResourceHelper.GetEmbeddedResource(Constants.PULL_CONNECTOR_ICON, GetType().Assembly)); }
        }

        public SystemConnectorDTO ConnectorSettings
        {
            get { return _connectorSettings; }
            set
            {
                // The meta document is reloaded only on the first assignment or when the SystemId
                // changes; assigning the same system again keeps the cached document.
                if (_connectorSettings == null || _connectorSettings.SystemId != value.SystemId)
                {
                    _metaDocument = PullConnectorMetaGatherer.RetrieveMetaDocument();
                }
                _connectorSettings = value;
            }
        }

        public List<string> CustomFieldAttributes
        {
            get { return new List<string>(); }
        }

        public List<string> CustomRecordAttributes
        {
            get { return new List<string>(); }
        }

        public string ImportType
        {
            get { return _currentImportId; }
            set { _currentImportId = value; }
        }

        public MetaDataDocument MetaDataDocument
        {
            get { return _metaDocument; }
        }

        public List<SystemImport> PermittedImports
        {
            get
            {
                if (_connectorSettings == null)
                {
                    throw new InvalidOperationException("SystemConnector has not been set.");
                }
                // Returns a new list copied from the meta document, so callers can change it
                // without touching the cached document.
                return new List<SystemImport>(_metaDocument);
            }
        }

        public string PrettifiedConnectorName(string language)
        {
            return Constants.PULL_CONNECTOR_NAME;
        }

        public IList<ReaderOption> GetReaderOptions(string language)
        {
            // This option key is the one PullDataInterop reads. If the user leaves it blank, the
            // reader falls back to today's date.
            return new List<ReaderOption>() {
                new ReaderOption(Constants.OPTION_CYCLE_START_DATE, "Cycle start date")
            };
        }

        public void ValidateSettings(TransformDefinition transformDefinition, IList<ReaderOption> options, string[] optionValues)
        {
        }
    }
}
