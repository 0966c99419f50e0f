/*
 * Holds the read-only service name, host name and port that Advertise reads when it builds the DNS
 * service instance.
 */
namespace ServiceDiscovery
{
    public class  ServiceProfile
    {
        private readonly string _service_name;
        private readonly string _host_name;
        private readonly ushort _port;

        /// <summary>
        /// Values are stored exactly as given, with no null or range checks.
        /// </summary>
        public ServiceProfile(string service_name, string host_name, ushort port)
        {
            _service_name = service_name;
            _host_name = host_name;
            _port = port; 
        }

        public string ServiceName => _service_name;
        public string ServiceHost => _host_name;
        public ushort ServicePort => _port;
    }
}
