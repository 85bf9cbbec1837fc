// Stand-in of the integration platform's Realisable.Utils API: only the members the connector calls.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Realisable.Utils
{
    public static class Encryption
    {
        /// <summary>
        /// The stand-in platform keeps the connection string in plain text, so it is handed back as
        /// it is.
        /// </summary>
        public static string DecryptString(string value, string key)
        {
            return value;
        }
    }

    public static class ConfigurationUtil
    {
        public static bool HasConfigSetting(string name)
        {
            return ConfigurationManager.AppSettings[name] != null;
        }

        public static string ConfigurationSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }

    public static class ConvertExtensions
    {
        public static T ConvertTo<T>(this object value)
        {
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class ResourceHelper
    {
        /// <summary>
        /// The stream of the assembly's manifest resource whose name ends with the file name; null
        /// when there is none.
        /// </summary>
        public static Stream GetEmbeddedResource(string name, Assembly assembly)
        {
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("." + name));
            return resourceName == null ? null : assembly.GetManifestResourceStream(resourceName);
        }
    }
}
