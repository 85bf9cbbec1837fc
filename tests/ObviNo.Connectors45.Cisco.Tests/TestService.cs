/*
 * Test host that serves an editable copy of test-data.json from a ServiceHost on a free loopback
 * port, with helpers that build connector settings and readers as the platform does. The
 * constructor loads the data, lets a test edit it through the callback, writes it to a temp file
 * and starts the host on that file. Dispose stops the host and deletes the file, so each instance
 * must be disposed. Run takes an import's field list from the meta extender, reads every record
 * through a reader pointed at this host and returns each as a field-to-value map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CiscoService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realisable.JobDefinition;
using Realisable.Resources;
using Realisable.Utils.DTO;

namespace ObviNo.Connectors45.Cisco.Tests
{
    /// <summary>
    /// The replacement service on a free loopback port, serving test-data.json as the test changes
    /// it; Run drives one import as the platform does.
    /// </summary>
    sealed class TestService : IDisposable
    {
        /// <summary>
        /// Default token that System sends as the password; a test may pass a different one.
        /// </summary>
        public const string TOKEN = "test-token";
        /// <summary>
        /// Default cycle start date that Initialise hands to the reader option.
        /// </summary>
        public const string CYCLE_START = "2026-12-01";

        /// <summary>
        /// GetTempFileName creates the file at once; the constructor overwrites it with the edited
        /// data and Dispose deletes it.
        /// </summary>
        private readonly string _dataFile = Path.GetTempFileName();
        private readonly ServiceHost _host;
        public string Url { get; }

        public TestService(Action<JObject> change = null)
        {
            // Dates stay raw strings and floats become decimals, so writing the data back does not
            // reformat or round them.
            JObject data = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-data.json")),
                new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
            // The callback runs before the file is written, so the host serves the test's edited
            // data.
            change?.Invoke(data);
            File.WriteAllText(_dataFile, data.ToString());

            // Binding to port 0 lets the system pick a free port; the listener is stopped straight
            // after so the host can bind that port.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)freePort.LocalEndpoint).Port}/";
            freePort.Stop();
            _host = new ServiceHost(Url, _dataFile);
            _host.Start();
        }

        public SystemConnectorDTO System(string token = TOKEN)
        {
            // The host URL goes in as the connection string and the token as the password.
            return new SystemConnectorDTO() { SystemId = 1, ConnectionString = Url, Password = token };
        }

        public static PullDataInterop Initialise(SystemConnectorDTO system, string importType, string cycleStartDate = CYCLE_START)
        {
            TransformDefinition transformDefinition = new TransformDefinition();
            transformDefinition.Options.SetProperty(GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT, importType);
            // The option id comes from the meta extender, so it stays in step with the single
            // reader option it declares.
            transformDefinition.Options.SetProperty(new PullMetaExtender().GetReaderOptions("en").Single().Id, cycleStartDate);
            PullDataInterop reader = new PullDataInterop();
            reader.Initialise(transformDefinition, false, system);
            return reader;
        }

        /// <summary>
        /// Each record's values of the fields that the meta document lists for the import.
        /// </summary>
        public List<Dictionary<string, string>> Run(string importType)
        {
            PullMetaExtender metaExtender = new PullMetaExtender() { ConnectorSettings = System() };
            // Single throws if the import type is not among the permitted imports.
            string[] fieldIds = metaExtender.PermittedImports.Single(i => i.Id == importType).Records.Single().Fields.Select(f => f.Id).ToArray();
            List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
            using (PullDataInterop reader = Initialise(System(), importType))
            {
                // RecordCount is read before iterating and later compared with the number of
                // records actually read.
                int count = reader.RecordCount;
                while (reader.MoveNext())
                {
                    // Values come back in the order of fieldIds, which the next line relies on to
                    // pair each value with its field by position.
                    string[] values = reader.GetValues(ref fieldIds);
                    records.Add(fieldIds.Select((id, i) => new { id, value = values[i] }).ToDictionary(f => f.id, f => f.value));
                }
                Xunit.Assert.Equal(count, records.Count);
            }
            return records;
        }

        public void Dispose()
        {
            // The host is disposed before the file is deleted, so it no longer serves the file
            // when it goes.
            _host.Dispose();
            File.Delete(_dataFile);
        }
    }
}
