/*
 * Carries reader settings. PullDataInterop fills only CycleStartDate, and MaximumRecordCount turns
 * an unset RecordCount into int.MaxValue.
 */
using System.Collections.Generic;

namespace ObviNo.Connectors45.Cisco
{
    public class ReaderOptions 
    {
        public string CycleStartDate { get; set; }
        public int? RecordCount { get; set; }
        public int MaximumRecordCount { get { return RecordCount ?? int.MaxValue; } }
        public List<string> DeviceStatusList { get; set; }        
        
        public ReaderOptions() { }
    }
}
