/*
 * Writes diagnostic lines to the Cisco.txt trace file only when the CISCOTRACE configuration
 * setting is true, and also to the debug output when a debugger is attached. The setting is read
 * once, on first use, and then cached in static fields. Each line records the thread id, the
 * shortened source path, the line number, the calling member and the message.
 */
using Realisable.Log;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using Realisable.Utils;

namespace ObviNo.Connectors45.Cisco
{
    static class TraceWriter
    {
        private const string FILE_NAME = "Cisco.txt";
        private const string LOCAL_DIR = @"C:\Development\IManConnectors\ObviNo.Connectors45.Cisco\ObviNo.Connectors45.Cisco\";
        private const string TRACE_FLAG = "CISCOTRACE";
        private const string MESSAGE_FORMAT = "{0} ({1}) - {2} - {3} - {4}";

        static bool _trace;
        static bool _traceInitialized;

        static bool Trace
        {
            get
            {
                // When the setting is absent, tracing stays off.
                if (!_traceInitialized)
                {
                    if (ConfigurationUtil.HasConfigSetting(TRACE_FLAG))
                    {
                        _trace = ConfigurationUtil.ConfigurationSetting(TRACE_FLAG).ConvertTo<bool>();
                    }
                    _traceInitialized = true;
                }
                return _trace;
            }
        }

        public static void Info(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Caller details are passed on explicitly, so the trace line points at Info's caller
            // rather than at Info itself.
            Write($"INFO - {message}", memberName, sourceFilePath, sourceLineNumber);
        }

        private static void Write(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (Trace)
            {
                sourceFilePath = CleanFilePath(sourceFilePath);
                string output = string.Format(MESSAGE_FORMAT, Thread.CurrentThread.ManagedThreadId, sourceFilePath, sourceLineNumber, memberName, message);
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(output);
                }
                // Failures while writing the trace file are swallowed, so tracing never breaks the
                // operation being traced.
                try
                {
                    TraceUtility.WriteToTrace(FILE_NAME, output);
                } catch { }
            }
        }

        /// <summary>
        /// A path that contains the local source directory loses that many characters from its
        /// front, which leaves a path relative to the project.
        /// </summary>
        private static string CleanFilePath(string filePath, string directory = LOCAL_DIR)
        {
            if (filePath.Contains(directory))
            {
                return filePath.Substring(directory.Length, filePath.Length - directory.Length);
            }
            return filePath;
        }        
    }
}
