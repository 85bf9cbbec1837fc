// Replacement of the connectivity management service's REST API (rws/api/v1/...), for running the
// connector here: an HttpListener server that answers exactly the requests the connector's services
// make, computing every answer from a JSON data file that it reads again on each request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CiscoService
{
    public class ServiceHost : IDisposable
    {
        private const string API_PATH = "rws/api/v1/";
        private const int DEFAULT_PAGE_SIZE = 50;

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly string _dataFile;

        /// <summary>
        /// prefix is the address to listen on, such as http://127.0.0.1:8080/; dataFile is the JSON
        /// file that holds the account's token, users, customers, rate plans and devices.
        /// </summary>
        public ServiceHost(string prefix, string dataFile)
        {
            _listener.Prefixes.Add(prefix);
            _basePath = new Uri(prefix).AbsolutePath + API_PATH;
            _dataFile = dataFile;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpStatusCode status;
            JToken body;
            try
            {
                JObject data = ReadData();
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.Headers["Authorization"] != "Basic " + (string)data["token"])
                {
                    status = HttpStatusCode.Unauthorized;
                    body = Error("Invalid credentials");
                }
                else
                {
                    body = context.Request.HttpMethod == "GET" && path.StartsWith(_basePath)
                        ? Route(data, path.Substring(_basePath.Length).Split('/'), context.Request.QueryString)
                        : null;
                    status = body == null ? HttpStatusCode.NotFound : HttpStatusCode.OK;
                    body = body ?? Error("Not found: " + path);
                }
            }
            catch (Exception ex)
            {
                status = HttpStatusCode.InternalServerError;
                body = Error(ex.Message);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject ReadData()
        {
            // Dates and amounts stay as the file writes them, as the service sends them.
            using (var reader = new JsonTextReader(new StreamReader(_dataFile)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>
        /// The answer to one GET below rws/api/v1/, or null when nothing is there. The fields
        /// parameter is ignored: every answer carries all that the data holds.
        /// </summary>
        private static JToken Route(JObject data, string[] segments, NameValueCollection query)
        {
            switch (segments[0])
            {
                case "users" when segments.Length == 1:
                    return Page(data["users"], "users", query);

                case "customers" when segments.Length == 2:
                    JObject customer = FindById(data["customers"], "id", segments[1]);
                    return customer == null ? null : new JObject(
                        new JProperty("name", customer["name"]),
                        new JProperty("accountName", customer["accountName"]),
                        new JProperty("contacts", customer["contacts"] ?? new JArray()),
                        new JProperty("billingAddress", customer["billingAddress"]));

                case "rateplans" when segments.Length == 1:
                    return new JObject(new JProperty("ratePlans", data["ratePlans"]), new JProperty("lastPage", true));

                case "devices" when segments.Length == 1:
                    DateTimeOffset modifiedSince = ParseDate(query["modifiedSince"]);
                    IEnumerable<JToken> devices = data["devices"].Where(d =>
                        (string)d["status"] == query["status"] && ParseDate((string)d["dateModified"]) >= modifiedSince);
                    return Page(new JArray(devices.Select(DeviceFields)), "devices", query);

                case "devices":
                    JObject device = FindById(data["devices"], "iccid", segments[1]);
                    if (device == null)
                    {
                        return null;
                    }
                    if (segments.Length == 2)
                    {
                        return DeviceFields(device);
                    }
                    switch (segments.Length == 3 ? segments[2] : null)
                    {
                        case "usageInZone":
                            return UsageInZone(device, query["cycleStartDate"]);
                        case "sessionInfo":
                            return new JObject(
                                new JProperty("iccid", device["iccid"]),
                                new JProperty("dateSessionStarted", device["session"]?["dateSessionStarted"]),
                                new JProperty("dateSessionEnded", device["session"]?["dateSessionEnded"]));
                        case "ctdUsages":
                            return CycleToDateUsage(data, device);
                    }
                    return null;
            }
            return null;
        }

        /// <summary>
        /// One page of the list, numbered from 1, with lastPage set on the page that holds its end.
        /// </summary>
        private static JObject Page(JToken list, string name, NameValueCollection query)
        {
            int pageNumber = int.Parse(query["pageNumber"] ?? "1");
            int pageSize = int.Parse(query["pageSize"] ?? DEFAULT_PAGE_SIZE.ToString());
            return new JObject(
                new JProperty("pageNumber", pageNumber),
                new JProperty(name, new JArray(list.Skip((pageNumber - 1) * pageSize).Take(pageSize))),
                new JProperty("lastPage", pageNumber * pageSize >= list.Count()));
        }

        private static JObject FindById(JToken list, string idName, string id)
        {
            return list.OfType<JObject>().FirstOrDefault(o => (string)o[idName] == id);
        }

        /// <summary>
        /// The device as the service reports it: its own fields, without the session and usage it
        /// is stored with.
        /// </summary>
        private static JObject DeviceFields(JToken device)
        {
            JObject fields = (JObject)device.DeepClone();
            fields.Remove("session");
            fields.Remove("usage");
            return fields;
        }

        /// <summary>
        /// The device's usage entries of one cycle, grouped in an object keyed by zone; an empty
        /// object when it has none in that cycle.
        /// </summary>
        private static JObject UsageInZone(JObject device, string cycleStartDate)
        {
            DateTime cycleStart = ParseDate(cycleStartDate).Date;
            JObject zones = new JObject();
            foreach (JObject entry in CycleEntries(device).Where(e => CycleStart(e) == cycleStart))
            {
                JObject usage = (JObject)entry.DeepClone();
                usage.Remove("cycleStartDate");
                string zone = (string)entry["zone"];
                if (zones[zone] == null)
                {
                    zones[zone] = new JArray();
                }
                ((JArray)zones[zone]).Add(usage);
            }
            return new JObject(
                new JProperty("iccid", device["iccid"]),
                new JProperty("cycleStartDate", cycleStartDate),
                new JProperty("deviceCycleUsageInZones", zones));
        }

        /// <summary>
        /// Sums the device's usage in its latest cycle. The overage limit is reached when that
        /// cycle's data is over the data its rate plan includes (in MB, over all zones).
        /// </summary>
        private static JObject CycleToDateUsage(JObject data, JObject device)
        {
            List<JObject> entries = CycleEntries(device).ToList();
            DateTime latest = entries.Select(CycleStart).DefaultIfEmpty().Max();
            List<JObject> current = entries.Where(e => CycleStart(e) == latest).ToList();
            long dataUsage = current.Sum(e => (long?)e["dataUsage"] ?? 0);
            int smsUsage = current.Sum(e => ((int?)e["smsmtusage"] ?? 0) + ((int?)e["smsmousage"] ?? 0));

            JObject ratePlan = FindById(data["ratePlans"], "name", (string)device["ratePlan"]);
            decimal includedMB = ratePlan?["dataUsage"]?["zones"]?.Children<JProperty>().Sum(z => (decimal?)z.Value["includedData"] ?? 0) ?? 0;
            return new JObject(
                new JProperty("iccid", device["iccid"]),
                new JProperty("ctdDataUsage", dataUsage),
                new JProperty("ctdSMSUsage", smsUsage),
                new JProperty("overageLimitReached", ratePlan != null && dataUsage > includedMB * 1048576));
        }

        private static IEnumerable<JObject> CycleEntries(JObject device)
        {
            return device["usage"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        private static DateTime CycleStart(JObject entry)
        {
            return ParseDate((string)entry["cycleStartDate"]).Date;
        }

        private static DateTimeOffset ParseDate(string date)
        {
            return DateTimeOffset.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        private static JObject Error(string message)
        {
            return new JObject(new JProperty("errorMessage", message));
        }
    }
}
