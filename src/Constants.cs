/*
 * Shared string constants: the reader's display name and icon resource, the import type names, and
 * the reader option key that PullMetaExtender offers and PullDataInterop reads back.
 */
using Realisable.Resources;

namespace ObviNo.Connectors45.Cisco
{
    class Constants
    {
        public const string IMAN_CONNECTOR_ID = "SYS.SYSCONNECTID";

        public const string PULL_CONNECTOR_NAME = "Cisco Reader";
        public const string PULL_CONNECTOR_ICON = "NodeIcon.bmp";
        public const string PULL_META_DOCUMENT = "PullMetaConnectorSource.xml";

        /// <summary>
        /// PullDataInterop compares the transform's import type with these names exactly, and any
        /// other value makes GetImportXml throw.
        /// </summary>
        public const string ENTITY_CUSTOMER = "Customer";
        public const string ENTITY_DATADETAIL = "DataDetail";
        public const string ENTITY_RATEPLAN = "RatePlan";
        public const string ENTITY_DEVICE = "Device";
        public const string ENTITY_SIMCARD = "SIMCard";
        public const string ENTITY_SMSDETAIL = "SMSDetail";
        public const string ENTITY_VOICEDETAIL = "VoiceDetail";

        public const string OPTION_CYCLE_START_DATE = "OptionCycleStartDate";
    }
}
