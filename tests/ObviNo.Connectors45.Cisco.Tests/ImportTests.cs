/*
 * Drives every import type through PullDataInterop against a local replacement service whose JSON
 * data a test may alter through a callback, then compares columns of the rows returned. Further
 * tests cover Initialise failures, MoveChild/MoveParent balance, reading users across pages, and
 * the device search across statuses, which goes through Client directly. Each test starts and
 * disposes its own TestService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Realisable.JobDefinition;
using Xunit;

namespace ObviNo.Connectors45.Cisco.Tests
{
    /// <summary>
    /// Each import through PullDataInterop as the platform drives it, against the replacement
    /// service serving test-data.json.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// Each row maps a field id to its value as text. The service is disposed once the import
        /// has been read into the list.
        /// </summary>
        private static List<Dictionary<string, string>> Run(string importType, Action<JObject> change = null)
        {
            using (TestService service = new TestService(change))
            {
                return service.Run(importType);
            }
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for a row that lacks the field, so a
        /// missing column fails the test.
        /// </summary>
        private static string[] Column(List<Dictionary<string, string>> records, string fieldId)
        {
            return records.Select(r => r[fieldId]).ToArray();
        }

        [Fact]
        public void CustomerImportWritesUsersWithAKnownCustomer()
        {
            var records = Run("Customer");

            Assert.Equal(new[] { "ann", "ben" }, Column(records, "Username"));
            Assert.Equal(new[] { "1", "11", "Northwind", "Jane", "jane@example.com", "Bristol", "BS1" },
                new[] { "UserId", "CustomerId", "Name", "ContactName", "ContactEmail", "BillingAddressCity", "BillingAddressPostalCode" }.Select(f => records[0][f]));
            Assert.Equal("LOCKED", records[1]["UserStatus"]);
            // A user whose customer has no contact or billing line is expected to give null, not
            // an empty string.
            Assert.Null(records[1]["ContactName"]);
            Assert.Null(records[1]["BillingAddressLine1"]);
        }

        [Fact]
        public void RatePlanImportDerivesPaymentTypeAndSharing()
        {
            var records = Run("RatePlan");

            Assert.Equal(new[] { "Pool Plan", "501", "7", "USD10.50", "150", "Monthly Pool", "Monthly", "False" },
                new[] { "Name", "ID", "VersionID", "SubscriptionCharge", "IncludedDataUsageMB", "PlanType", "PaymentType", "Shared" }.Select(f => records[0][f]));
            // The charge is the currency code followed by the amount as given, so 3 stays GBP3
            // while 10.50 keeps its two decimals.
            Assert.Equal(new[] { "GBP3", "Prepaid", "True" }, new[] { "SubscriptionCharge", "PaymentType", "Shared" }.Select(f => records[1][f]));
        }

        [Fact]
        public void DeviceImportWritesAZoneRowPerActivatedDeviceWithUsageAndAKnownPlan()
        {
            var records = Run("Device");

            // d2 is DEACTIVATED, d3's plan is unknown, d4 has no usage and d5 is older than the cycle.
            Assert.Equal(new[] { "d1", "d1" }, Column(records, "ICCID"));
            // Volumes are in bytes: 1572864 is 1.5 × 1048576 for zone A and 524288 is 0.5 MB for
            // zone B, one row per zone of d1.
            Assert.Equal(new[] { "1572864", "524288" }, Column(records, "DataVolume"));
            // The totals are sums of their parts: SMSVolume 6 is 4 MT plus 2 MO, and VoiceVolume
            // 90 is 60 MT plus 30 MO.
            Assert.Equal(new[] { "2026-12-01", "TRUCK-1", "Northwind", "Pool Plan", "PUBLISHED", "10.50", "6", "4", "2", "90", "60", "30" },
                new[] { "CycleStartDate", "DeviceID", "Customer", "StandardRatePlan", "Status", "SubscriberCharge", "SMSVolume", "SMSMTVolume", "SMSMOVolume", "VoiceVolume", "VoiceMTVolume", "VoiceMOVolume" }.Select(f => records[0][f]));
        }

        [Fact]
        public void DataDetailImportWritesTheFirstZoneOfEachDevice()
        {
            var records = Run("DataDetail");

            Assert.Equal(new[] { "d1", "d2" }, Column(records, "ICCID"));
            Assert.Equal(new[] { "A", "A" }, Column(records, "Zone"));
            // DataVolumeMB divides the byte count by 1048576, so the 1572864 bytes of d1 in zone A
            // give 1.5.
            Assert.Equal(new[] { "1.5", "0" }, Column(records, "DataVolumeMB"));
            // A device with no data charge gives an empty string here, unlike the nulls of the
            // Customer import.
            Assert.Equal(new[] { "Pooled", "" }, Column(records, "DataCharge"));
            Assert.Equal(new[] { "Monthly Pool", "Prepaid Single" }, Column(records, "PlanType"));
        }

        [Fact]
        public void SIMCardImportWritesEveryDeviceModifiedInTheCycle()
        {
            var records = Run("SIMCard");

            // The ACTIVATED devices come first and the DEACTIVATED d2 last, the same order the
            // device search returns.
            Assert.Equal(new[] { "d1", "d3", "d4", "d2" }, Column(records, "ICCID"));
            // d1 sums both zones, 1572864 + 524288 = 2097152 bytes = 2 MB. 0.001953125 MB is 2048
            // bytes.
            Assert.Equal(new[] { "2", "0.001953125", "0", "0" }, Column(records, "MonthToDateUsageMB"));
            // d1 has 9 SMS, which is 4 + 2 + 3 from the SMSDetail rows; d2 has the 5 MO.
            Assert.Equal(new[] { "9", "1", "0", "5" }, Column(records, "MonthToDateSMS"));
            Assert.Equal(new[] { "True", "False", "False", "False" }, Column(records, "InSession"));
            Assert.Equal(new[] { "ACTIVATED", "ACTIVATED", "ACTIVATED", "DEACTIVATED" }, Column(records, "SIMStatus"));
        }

        [Fact]
        public void SMSDetailImportSplitsMTAndMOCounts()
        {
            var records = Run("SMSDetail");

            Assert.Equal(new[] { "d1 A MT 4", "d1 A MO 2", "d1 B MT 3", "d2 A MO 5" },
                records.Select(r => $"{r["ICCID"]} {r["Zone"]} {r["MessageType"]} {r["SMSVolume"]}"));
            Assert.Equal(new[] { "Monthly - Pooled", "Pooled" }, new[] { "IncludedMode", "IncludedSMS" }.Select(f => records[0][f]));
            // IncludedMode joins the payment type and the included mode with " - ", so a prepaid
            // plan with no included mode leaves the trailing "Prepaid - ".
            Assert.Equal(new[] { "Prepaid - ", "" }, new[] { "IncludedMode", "IncludedSMS" }.Select(f => records[3][f]));
        }

        [Fact]
        public void VoiceDetailImportWritesEveryZoneOfEachDevice()
        {
            var records = Run("VoiceDetail");

            Assert.Equal(new[] { "d1 A 90", "d1 B 0", "d2 A 12" }, records.Select(r => $"{r["ICCID"]} {r["Zone"]} {r["VoiceVolume"]}"));
            Assert.Equal(new[] { "Monthly - Per Sim", "Monthly - Per Sim", "Prepaid - " }, Column(records, "IncludedMode"));
        }

        [Fact]
        public void InitialiseRejectsAnUnknownImportABadDateAndAWrongToken()
        {
            using (TestService service = new TestService())
            {
                // An import type that is not offered throws ArgumentOutOfRangeException, and a
                // date in the day/month/year form throws FormatException.
                Assert.Throws<ArgumentOutOfRangeException>(() => TestService.Initialise(service.System(), "Invoice"));
                Assert.Throws<FormatException>(() => TestService.Initialise(service.System(), "Device", "01/12/2026"));
                // With a wrong token the service answers 401, and that arrives as an
                // AggregateException around an HttpRequestException.
                AggregateException error = Assert.Throws<AggregateException>(() => TestService.Initialise(service.System("wrong"), "Customer"));
                Assert.Contains("401", Assert.IsType<HttpRequestException>(error.InnerException).Message);
                // Disposing a reader whose Initialise failed leaves the failure as it was.
                using (PullDataInterop reader = new PullDataInterop())
                {
                    // An empty password fails with a plain Exception, and the reader's Dispose at
                    // the end of the using block must not replace it.
                    Assert.Equal("Missing password", Assert.Throws<Exception>(() => reader.Initialise(new TransformDefinition(), false, service.System(""))).Message);
                }
            }
        }

        [Fact]
        public void MoveChildToAMissingRecordIsBalancedByMoveParent()
        {
            using (TestService service = new TestService())
            using (PullDataInterop reader = TestService.Initialise(service.System(), "VoiceDetail"))
            {
                Assert.True(reader.MoveNext());
                // Moving to a child record that is not there leaves an empty level: RecordCount 0,
                // and MoveNext is false.
                Assert.False(reader.MoveChild("Zone"));
                Assert.Equal(0, reader.RecordCount);
                Assert.False(reader.MoveNext());
                // MoveParent returns to the three VoiceDetail rows (d1 A, d1 B, d2 A) with the
                // cursor still on the first, so the next MoveNext reaches zone B.
                Assert.True(reader.MoveParent());
                Assert.Equal(3, reader.RecordCount);
                Assert.True(reader.MoveNext());
                string[] fieldIds = { "Zone", "Missing" };
                // A field id the record lacks gives null in its position instead of throwing.
                Assert.Equal(new[] { "B", null }, reader.GetValues(ref fieldIds));
            }
        }

        [Fact]
        public void UsersAreReadOverEveryPage()
        {
            // The 120 users are more than the replacement service's default page size of 50, so
            // ids 1 to 120 only come back in order if reading continues until lastPage.
            var records = Run("Customer", data => data["users"] = new JArray(
                Enumerable.Range(1, 120).Select(i => new JObject(new JProperty("userId", i), new JProperty("customerId", 11)))));

            Assert.Equal(Enumerable.Range(1, 120).Select(i => i.ToString()), Column(records, "UserId"));
        }

        [Fact]
        public void DeviceSearchOfEveryStatusStopsAfterTwoPagesAndFailsWithTheSearchError()
        {
            // Adds 120 ACTIVATED devices modified after the cycle start, on top of the data's d1,
            // d3 and d4.
            using (TestService service = new TestService(data => ((JArray)data["devices"]).Add(Enumerable.Range(1, 120).Select(i => new JObject(
                new JProperty("iccid", "bulk" + i), new JProperty("status", "ACTIVATED"), new JProperty("dateModified", "2026-12-07T00:00:00+00:00"))))))
            using (Client client = new Client(service.System()))
            {
                var devices = client.SearchAllDevices(Helper.ConvertDate(TestService.CYCLE_START));

                // 100 of the 123 ACTIVATED devices, then d2, the one DEACTIVATED device.
                Assert.Equal(101, devices.Count);
                Assert.Equal("d2", devices.Last().ICCID);
            }
            using (TestService service = new TestService())
            using (Client client = new Client(service.System("wrong")))
            {
                // The same 401 arrives through SearchAllDevices, with the inner message prefixed
                // by the search error text.
                AggregateException error = Assert.Throws<AggregateException>(() => client.SearchAllDevices(Helper.ConvertDate(TestService.CYCLE_START)));
                Assert.StartsWith("Error searching devices: ", error.InnerException.Message);
            }
        }
    }
}
