/*
 * Holds a device session's start and end dates as strings; InSession is true only when a start
 * date exists and no end date does.
 */
using Newtonsoft.Json;

namespace ObviNo.Connectors45.Cisco.Entities
{
    public class Session
    {
        [JsonProperty("dateSessionStarted")]
        public string DateSessionStarted { get; set; }

        [JsonProperty("dateSessionEnded")]
        public string DateSessionEnded { get; set; }

        public bool InSession
        {
            get
            {
                // Only null counts as absent, so an empty-string date is treated as present.
                if (DateSessionStarted == null)
                {
                    return false;
                }
                else
                if (DateSessionEnded == null)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
