// Stand-in of the integration platform's Realisable.JobDefinition API: only the members the
// connector calls, and the setter through which the platform's side fills the options.
using System.Collections.Generic;
using Realisable.Utils;

namespace Realisable.JobDefinition
{
    public class TransformDefinition
    {
        public TransformOptions Options { get; } = new TransformOptions();
    }

    public class TransformOptions
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetProperty(string key, object value)
        {
            _values[key] = value;
        }

        public string GetProperty(string key)
        {
            return GetProperty<string>(key);
        }

        /// <summary>
        /// An option that was never set gives default(T).
        /// </summary>
        public T GetProperty<T>(string key)
        {
            return _values.TryGetValue(key, out object value) && value != null ? value.ConvertTo<T>() : default(T);
        }
    }
}
