// Stand-in of the integration platform's Realisable.Utils.DTO API: only the members the connector calls.
namespace Realisable.Utils.DTO
{
    /// <summary>
    /// The settings of one connected system as the platform stores them.
    /// </summary>
    public class SystemConnectorDTO
    {
        public int SystemId { get; set; }
        public string ConnectionString { get; set; }
        public string Password { get; set; }
    }
}
