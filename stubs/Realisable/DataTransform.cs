// Stand-in of the integration platform's Realisable.Data.Transform API: only the members the
// connector calls.
using System;
using System.Collections.Generic;
using Realisable.JobDefinition;
using Realisable.Utils.DTO;

namespace Realisable.Data.Transform
{
    /// <summary>
    /// The reader the platform drives for an import: Initialise, then RecordCount, MoveNext,
    /// GetValues, MoveChild and MoveParent.
    /// </summary>
    public interface IReader : IDisposable
    {
        void Initialise(TransformDefinition transformDef, bool testMode, SystemConnectorDTO system);
        string[] GetValues(ref string[] fieldIds);
        bool MoveChild(string recordId);
        bool MoveNext();
        bool MoveParent();
        int RecordCount { get; }
        string Source { get; }
    }

    /// <summary>
    /// One record being written: the fields it was made with and the values set on them.
    /// </summary>
    public class Transaction
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _setFields = new HashSet<string>();

        public Transaction(params string[] fieldNames)
        {
            foreach (string fieldName in fieldNames)
            {
                _values[fieldName] = null;
            }
        }

        public bool HasField(string fieldName)
        {
            return _values.ContainsKey(fieldName);
        }

        public bool IsFieldSet(string fieldName)
        {
            return _setFields.Contains(fieldName);
        }

        public object GetValue(string fieldName)
        {
            return _values[fieldName];
        }

        /// <summary>
        /// isSet says whether the new value counts as set. A field the transaction was not made
        /// with throws KeyNotFoundException.
        /// </summary>
        public void SetFieldValue(string fieldName, object value, bool isSet)
        {
            if (!HasField(fieldName))
            {
                throw new KeyNotFoundException("No field [" + fieldName + "]");
            }
            _values[fieldName] = value;
            if (isSet)
            {
                _setFields.Add(fieldName);
            }
            else
            {
                _setFields.Remove(fieldName);
            }
        }
    }
}
