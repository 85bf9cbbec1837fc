// Stand-in of the integration platform's Realisable.Log API: only the members the connector calls.
using System;
using System.IO;

namespace Realisable.Log
{
    public static class TraceUtility
    {
        /// <summary>
        /// Appends the line to the named file in the system's temp folder.
        /// </summary>
        public static void WriteToTrace(string fileName, string line)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), fileName), line + Environment.NewLine);
        }
    }
}
