namespace VideoDownloader.Model
{
    /// <summary>The proxy the user set in the options.</summary>
    public class Proxy
    {
        /// <summary>The default offered before the user sets one.</summary>
        public static readonly Proxy Localhost = new Proxy("localhost", 8080, string.Empty, string.Empty, false);

        public Proxy(string address, int port, string login, string password, bool authorizationRequired)
        {
            Address = address;
            Port = port;
            Login = login;
            Password = password;
            AuthorizationRequired = authorizationRequired;
        }

        public string Address { get; set; }

        public int Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool AuthorizationRequired { get; set; }
    }
}
