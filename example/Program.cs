// Does the integration platform's part and no more: loads the connector, lists its imports, runs
// one import against the service and prints the records.
// mono Example.exe <service url ending in /> <token> <import type> [cycle start date]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ObviNo.Connectors45.Cisco;
using Realisable.Connectors;
using Realisable.JobDefinition;
using Realisable.Resources;
using Realisable.Utils.DTO;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Three arguments are required and a fourth, the cycle start date, is optional. Any
            // other count prints the usage and exits with 2, apart from 1 for a failure and 0 for
            // success.
            if (args.Length < 3 || args.Length > 4)
            {
                Console.Error.WriteLine("Usage: mono Example.exe <service url ending in /> <token> <import type> [cycle start date]");
                return 2;
            }
            try
            {
                // The service URL goes in as ConnectionString and the token as Password. This one
                // settings object serves both the metadata calls below and reader.Initialise, so
                // both reach the same service.
                SystemConnectorDTO system = new SystemConnectorDTO() { SystemId = 1, ConnectionString = args[0], Password = args[1] };
                PullMetaExtender metaExtender = new PullMetaExtender() { ConnectorSettings = system };
                Console.WriteLine("Connector: " + metaExtender.PrettifiedConnectorName("en"));
                // The using block disposes the bitmap as soon as its size is printed.
                using (Bitmap icon = metaExtender.ConnectorBitmap)
                {
                    Console.WriteLine($"Icon: {icon.Width}x{icon.Height}");
                }
                foreach (SystemImport systemImport in metaExtender.PermittedImports)
                {
                    Console.WriteLine($"Import: {systemImport.Id} ({string.Join(", ", systemImport.Records.Select(r => r.Id))})");
                }
                // Kept in a variable because the Id of its first entry is the key under which the
                // optional cycle start date is stored below.
                IList<ReaderOption> options = metaExtender.GetReaderOptions("en");
                foreach (ReaderOption option in options)
                {
                    Console.WriteLine($"Reader option: {option.Id} ({option.Description})");
                }

                TransformDefinition transformDefinition = new TransformDefinition();
                // The import type is stored under the platform's option key for the chosen import,
                // as the platform does before it drives a reader.
                transformDefinition.Options.SetProperty(GlobalResources.SYS_CONNECT_TRAN_TYPE_OPT, args[2]);
                if (args.Length > 3)
                {
                    // The date is stored under the Id of the first reader option, so this relies
                    // on that option being the cycle start date. If GetReaderOptions returns no
                    // options, options[0] throws and the catch below exits with 1.
                    transformDefinition.Options.SetProperty(options[0].Id, args[3]);
                }
                // Field ids come from the record whose id equals the import type, within the
                // import of that same id. An import type not listed gives an empty array, so each
                // record prints only its numbered header.
                string[] fieldIds = metaExtender.PermittedImports.Where(i => i.Id == args[2])
                    .SelectMany(i => i.Records.Where(r => r.Id == args[2])).SelectMany(r => r.Fields).Select(f => f.Id).ToArray();

                using (PullDataInterop reader = new PullDataInterop())
                {
                    reader.Initialise(transformDefinition, false, system);
                    Console.WriteLine("RecordCount: " + reader.RecordCount);
                    int number = 0;
                    while (reader.MoveNext())
                    {
                        // The pre-increment numbers records from 1.
                        Console.WriteLine($"{args[2]} {++number}");
                        // fieldIds is passed by ref, so the reader may replace the array. The loop
                        // below reads fieldIds after the call, which keeps names and values
                        // paired.
                        string[] values = reader.GetValues(ref fieldIds);
                        for (int i = 0; i < fieldIds.Length; i++)
                        {
                            Console.WriteLine($"  {fieldIds[i]} = {values[i]}");
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Walks the InnerException chain so that wrapped causes are printed too. For
                // example, an AggregateException around an HttpRequestException gives two Error
                // lines, outermost first.
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    Console.Error.WriteLine($"Error: {e.GetType().Name}: {e.Message}");
                }
                return 1;
            }
        }
    }
}
