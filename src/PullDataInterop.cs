/*
 * Reads one import type's data from the Cisco client as an XML document and exposes it through
 * IReader as a tree of record sets. Initialise must run first: it creates the client, resolves the
 * cycle start date option, then fetches and loads the XML. Navigation keeps a stack of
 * ReaderPositionState, one entry per level. MoveChild pushes the named child Records set of the
 * current record, MoveNext advances within the top set, GetValues reads Fields of the selected
 * record, and MoveParent pops back a level.
 */
using Realisable.Data.Transform;
using Realisable.JobDefinition;
using Realisable.Resources;
using Realisable.Utils;
using Realisable.Utils.DTO;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ObviNo.Connectors45.Cisco
{
    public class PullDataInterop : IReader
    {
        private TransformDefinition _transformDefinition;
        private SystemConnectorDTO _system;

        private Client _client;
        private ReaderOptions _readerOptions;

        private readonly XmlDocument _data = new XmlDocument();
        private readonly Stack<ReaderPositionState> _readerState = new Stack<ReaderPositionState>();
        /// <summary>
        /// The import type is read from the transform options, and GetImportXml switches on it to
        /// pick which document to fetch.
        /// </summary>
        private string _importId;
        bool disposed = false;

        public void Initialise(TransformDefinition transformDef, bool testMode, SystemConnectorDTO system)
        {
            _transformDefinition = transformDef;
            _system = system;
            _importId = transformDef.Options.GetProperty(GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT);

            // The order matters: GetImportXml uses both _client and _readerOptions, so both must
            // exist before OpenDataDocument runs.
            Connect();
            GetReaderOptions();
            OpenDataDocument();
        }

        public string[] GetValues(ref string[] fieldIds)
        {
            // This needs a successful MoveNext on the top level first, because before that
            // CurrentNode is null and SelectSingleNode would throw.
            XmlNode currentNode = _readerState.Peek().CurrentNode;
            string[] values = new string[fieldIds.Length];
            for (int i = 0; i < fieldIds.Length; i++)
            {
                string fieldId = fieldIds[i];

                XmlNode field = currentNode.SelectSingleNode("Field[@name='" + fieldId + "']");
                // A field the record lacks leaves null in its slot, so the result always has one
                // entry per requested id, in the same order.
                if (field != null)
                {
                    values[i] = field.Attributes["value"].Value;
                }
            }
            return values;
        }

        public bool MoveChild(string recordId)
        {
            XmlNode currentNode = _readerState.Peek().CurrentNode;
            // Child sets are Records elements directly under the current Record, matched by their
            // name attribute.
            XmlNode target = currentNode.SelectSingleNode("Records[@name='" + recordId + "']");
            // A missing child still pushes an empty state. MoveNext then returns false, and the
            // caller's matching MoveParent keeps the stack balanced.
            PushReaderState(target);
            return target != null;
        }

        public bool MoveNext()
        {
            ReaderPositionState currentState = _readerState.Peek();
            // CurrentPosition starts at -1, so the first call selects index 0. With 3 records it
            // returns true three times, then false. RecordCount is 0 for the empty state.
            if (RecordCount > currentState.CurrentPosition + 1)
            {
                currentState.CurrentNode = currentState.CurrentNodes[++currentState.CurrentPosition];
                return true;
            }
            return false;
        }

        public bool MoveParent()
        {
            // Popping the root leaves the stack empty, and after that any member that calls Peek
            // throws InvalidOperationException.
            if (_readerState.Count > 0)
            {
                _readerState.Pop();
                return true;
            }
            return false;
        }

        public int RecordCount
        {
            get
            {
                ReaderPositionState state = _readerState.Peek();
                return state.CurrentNodes != null ? state.CurrentNodes.Count : 0;
            }
        }

        public string Source
        {
            get
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The client is disposed only on an explicit Dispose call. The finalizer passes
                // false and leaves managed objects alone, and the disposed flag makes repeated
                // calls harmless.
                if (disposing)
                {
                    _client?.Dispose();
                }
                disposed = true;
            }
        }

        private void Connect()
        {
            _client = new Client(_system);
        }

        private void GetReaderOptions()
        {
            // When the option is blank, the cycle starts today, written as a local yyyy-MM-dd
            // date.
            _readerOptions = new ReaderOptions()
            {
                CycleStartDate = GetOption(Constants.OPTION_CYCLE_START_DATE, DateTime.Now.ToString("yyyy-MM-dd"))
            };
        }

        private string GetOption(string option, string defaultValue)
        {
            string value = _transformDefinition.Options.GetProperty<string>(option);

            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private void PushReaderState(XmlNode node)
        {
            if (node != null)
            {
                // A Records node without a name attribute throws here. Position -1 means no record
                // is selected yet, so the first MoveNext selects index 0.
                ReaderPositionState readerState = new ReaderPositionState()
                {
                    CurrentId = node.Attributes["name"].Value,
                    CurrentNodes = node.SelectNodes("Record"),
                    CurrentPosition = -1
                };
                _readerState.Push(readerState);
            }
            else
            {
                _readerState.Push(new ReaderPositionState());
            }
        }

        private void OpenDataDocument()
        {
            TraceWriter.Info("OpenDataDocument()");
            string xml = GetImportXml();

            _data.LoadXml(xml);

            // The document element must be Records; otherwise an empty state is pushed and the
            // reader yields no records.
            PushReaderState(_data.SelectSingleNode("/Records"));
        }

        private string GetImportXml()
        {
            switch (_importId)
            {
                case Constants.ENTITY_CUSTOMER:
                    return _client.XmlDocumentCustomer();
                    
                case Constants.ENTITY_DATADETAIL:
                    return _client.XmlDocumentDataDetail(_readerOptions.CycleStartDate);
                   
                case Constants.ENTITY_DEVICE:
                    // The Device import asks only for devices in the ACTIVATED status.
                    return _client.XmlDocumentDevice(_readerOptions.CycleStartDate, Services.DeviceService.STATUS_ACTIVATED);
                    
                case Constants.ENTITY_RATEPLAN:
                    return _client.XmlDocumentRatePlan();                    

                case Constants.ENTITY_SIMCARD:
                    return _client.XmlDocumentSIMCard(_readerOptions.CycleStartDate);

                case Constants.ENTITY_SMSDETAIL:
                    return _client.XmlDocumentSMSDetail(_readerOptions.CycleStartDate);

                case Constants.ENTITY_VOICEDETAIL:
                    return _client.XmlDocumentVoiceDetail(_readerOptions.CycleStartDate);

                default:
                    throw new ArgumentOutOfRangeException("Unexpected import type: [" + _importId + "]");
            }
        }

        ~PullDataInterop()
        {
            Dispose(false);
        }
    }
}
