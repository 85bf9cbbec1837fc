/*
 * Unit tests for the rules the imports depend on: when a transaction field may be set, date and
 * byte conversions, JSON error handling, how rate plan modes are derived, flattening of per-zone
 * usage, and session state. Each test builds small inputs inline and asserts exact outputs, so the
 * cases also record the edge behaviour. These cases include unset fields, dates carrying a time
 * part, zero bytes, two differing plans, zones with missing values or none at all, and sessions
 * lacking a start.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using ObviNo.Connectors45.Cisco.Entities;
using ObviNo.Connectors45.Cisco.ExtensionMethods;
using Realisable.Data.Transform;
using Xunit;

namespace ObviNo.Connectors45.Cisco.Tests
{
    /// <summary>
    /// The rules in the helpers and entities that the imports rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CanFieldBeSetNeedsAFieldThatIsSetAndNotAnArrayList()
        {
            // The transaction declares two fields, Name and Lines; a name it does not declare is
            // never settable.
            Transaction transaction = new Transaction("Name", "Lines");
            Assert.False(transaction.CanFieldBeSet("Missing"));
            // A declared field that has no value yet is not settable either.
            Assert.False(transaction.CanFieldBeSet("Name"));

            transaction.SetFieldValue("Name", "Northwind");
            transaction.SetFieldValue("Lines", new ArrayList());
            Assert.True(transaction.CanFieldBeSet("Name"));
            // Once Name has a value it is settable, but Lines, holding an ArrayList, stays
            // unsettable even though it has a value.
            Assert.False(transaction.CanFieldBeSet("Lines"));
        }

        [Fact]
        public void HelperConvertsDatesAndBytes()
        {
            // A date-only string becomes midnight with a zero UTC offset.
            Assert.Equal("2026-12-01T00:00:00+00:00", Helper.ConvertDate("2026-12-01"));
            // Input that already has a time part is rejected with FormatException rather than
            // parsed.
            Assert.Throws<FormatException>(() => Helper.ConvertDate("2026-12-01T00:00:00"));
            // 1572864 bytes divided by 1048576 gives 1.5 megabytes, returned as a decimal.
            Assert.Equal(1.5m, Helper.ConvertBytesToMBs(1572864));
            Assert.Equal(0m, Helper.ConvertBytesToMBs(0));
            // A JSON array where an object is expected makes deserialisation throw
            // JsonSerializationException instead of returning null.
            Assert.Throws<JsonSerializationException>(() => Helper.DeserializeJsonResponse<User>("[1]"));
        }

        [Fact]
        public void RatePlanDerivesModesFromTypeAndAccount()
        {
            RatePlan pooled = new RatePlan() { Type = "Monthly Pool", AccountName = "Acme" };
            // The first word of Type gives the payment type; for this plan the SMS mode reads
            // Pooled while the voice mode still reads Per Sim.
            Assert.Equal(new object[] { "Monthly", true, "Monthly - Pooled", "Monthly - Per Sim" },
                new object[] { pooled.PaymentType, pooled.IsPooled, pooled.SMSIncludedMode, pooled.VoiceIncludedMode });

            RatePlan shared = new RatePlan() { Type = "Prepaid Single", AccountName = "Shared" };
            // This plan differs in both Type and AccountName; it is not pooled and both modes end
            // with an empty suffix after the payment type.
            Assert.Equal(new object[] { "Prepaid", false, "Prepaid - ", "Prepaid - " },
                new object[] { shared.PaymentType, shared.IsPooled, shared.SMSIncludedMode, shared.VoiceIncludedMode });

            // A Type such as Annual yields an empty payment type rather than an error.
            Assert.Equal("", new RatePlan() { Type = "Annual" }.PaymentType);
        }

        [Fact]
        public void UsageInZoneFlattensEveryZoneEntryAndCountsMissingValuesAsZero()
        {
            // Each zone key maps to an array of entries; Json.NET accepts the single-quoted JSON.
            DeviceUsageInZone usage = JsonConvert.DeserializeObject<DeviceUsageInZone>(
                "{'deviceCycleUsageInZones':{'A':[{'zone':'A','smsmtusage':4,'voiceMOUsage':3},{'zone':'A','dataUsage':7}],'B':[{'zone':'B'}]}}");

            DeviceCycleUsageInZoneData[] zones = usage.DeviceCycleUsageInZones;
            // Entries from every zone array are flattened into one array in order, so zone A
            // appears twice.
            Assert.Equal(new[] { "A", "A", "B" }, Array.ConvertAll(zones, z => z.Zone));
            // SMS comes from smsmtusage and voice from voiceMOUsage, and the first entry has no
            // dataUsage, so its data usage counts as zero.
            Assert.Equal(new[] { 4, 3, 0 }, new[] { zones[0].TotalSMSUsage, zones[0].TotalVoiceUsage, (int)zones[0].DataUsageValue });
            // An empty zone map gives an empty array, not null.
            Assert.Empty(JsonConvert.DeserializeObject<DeviceUsageInZone>("{'deviceCycleUsageInZones':{}}").DeviceCycleUsageInZones);
        }

        [Fact]
        public void SessionIsOpenOnlyWhenStartedAndNotEnded()
        {
            Assert.True(new Session() { DateSessionStarted = "2026-12-01" }.InSession);
            Assert.False(new Session() { DateSessionStarted = "2026-12-01", DateSessionEnded = "2026-12-02" }.InSession);
            // An end date without a start date is also not in session.
            Assert.False(new Session() { DateSessionEnded = "2026-12-02" }.InSession);
        }
    }
}
