namespace DomainModel
{
    public class Proxy
    {
        public bool UseProxy { get; set; }

        /// <summary>
        /// "host:port"
        /// </summary>
        public string HostWithPort { get; set; }

        /// <summary>
        /// "name" или "domain\name"
        /// </summary>
        public string User { get; set; }

        public string Password { get; set; }
    }
}
