/*
 * Small shared helpers for the Cisco services: URL-encoding query values, reformatting dates,
 * converting bytes to megabytes, and deserializing JSON with a trace of the payload when mapping
 * fails.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace ObviNo.Connectors45.Cisco
{
    public static class Helper
    {
        public static string UrlEncode(string url)
        {
            return HttpUtility.UrlEncode(url);
        }

        public static string ConvertDate (string date)
        {
            // The input must be exactly yyyy-MM-dd or ParseExact throws FormatException; the
            // output is that day at midnight with a fixed +00:00 offset, so T00:00:00+00:00
            // follows the date.
            return DateTime.ParseExact(date, "yyyy-MM-dd", null).ToString("yyyy-MM-ddTHH:mm:ss") + "+00:00";
        }

        public static decimal ConvertBytesToMBs (long bytes)
        {
            if (bytes == 0)
            {
                return decimal.Zero;

            } else
            {
                // Binary megabytes: 1048576 bytes gives 1 and 524288 gives 0.5. The division runs
                // in double before the cast to decimal.
                return (decimal)(bytes / 1024d / 1024d);
            }
        }

        public static T DeserializeJsonResponse<T> (string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            } catch (Exception ex)
            {
                // Only serialization errors are traced, together with the full JSON; every
                // exception is rethrown unchanged.
                if (ex is JsonSerializationException serialEx)
                {
                    TraceWriter.Info($"DESERIALIZATION ERROR: {serialEx.Message}");
                    TraceWriter.Info($"DESERIALIZATION DATA: {json}");
                }

                throw;
            }
        }
    }
}
