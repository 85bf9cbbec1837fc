/*
 * Reads a cycle's start date and keeps the zone usage section as a raw JToken;
 * DeviceCycleUsageInZones turns that section into typed records each time it is read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class DeviceUsageInZone
    {
        [JsonProperty("cycleStartDate")]
        public string CycleStartDate { get; set; }

        /// <summary>
        /// Kept untyped because the records sit three levels deep inside this section; the getter
        /// below unpacks them.
        /// </summary>
        [JsonProperty("deviceCycleUsageInZones")]
        public JToken DeviceCycleUsageInZonesValue { get; set; }

        public DeviceCycleUsageInZoneData[] DeviceCycleUsageInZones
        {
            get
            {
                List<DeviceCycleUsageInZoneData> usages = new List<DeviceCycleUsageInZoneData>();
                // An empty array or object gives an empty result. The getter builds a new array on
                // every access, so repeated reads deserialize again.
                if (DeviceCycleUsageInZonesValue.HasValues)
                {
                    foreach (JToken token in DeviceCycleUsageInZonesValue.Children())
                    {
                        JContainer container = token as JContainer;
                        // Walks three levels: each child of the section, then each of that child's
                        // children, then each of theirs, deserializing only the innermost tokens
                        // as DeviceCycleUsageInZoneData.
                        foreach (JToken dataToken in container.Children())
                        {
                            foreach(JToken usageToken in dataToken.Children())
                            {
                                usages.Add(usageToken.ToObject<DeviceCycleUsageInZoneData>());
                            }
                        }

                    }
                }

                return usages.ToArray();
            }
        }
    }

}
