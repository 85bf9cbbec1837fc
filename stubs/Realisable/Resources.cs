// Stand-in of the integration platform's Realisable.Resources API: only the members the connector calls.
namespace Realisable.Resources
{
    public static class GlobalResources
    {
        /// <summary>
        /// The transform option key under which the platform stores the chosen import type.
        /// </summary>
        public const string SYS_CONNECT_TRAN_TYPE_OPT = "SYS.CONNECTTRANTYPE";
    }
}
