using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DomainModel;

namespace Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests: it keeps each request that it gets, head and
    /// body, and answers it with what the test makes of it.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public const string Credentials = @"domain\name:secret";
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, byte[]> _respond;
        public readonly List<string> Requests = new List<string>();

        public TestServer(Func<string, byte[]> respond)
        {
            _respond = respond;
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static byte[] Reply(string status, byte[] body, string headers = "")
        {
            var head = $"HTTP/1.1 {status}\r\n{headers}Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
            return Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
        }

        /// <summary>
        /// A proxy that asks for Basic credentials until it gets <see cref="Credentials"/>.
        /// </summary>
        public static Func<string, byte[]> Proxy(Func<string, byte[]> respond)
        {
            var header = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials));
            return r => r.Contains(header) ? respond(r) : Reply("407 Proxy Authentication Required", new byte[0], "Proxy-Authenticate: Basic realm=\"test\"\r\n");
        }

        /// <summary>
        /// Saves the proxy setting at this server, with the user and password of <see cref="Credentials"/> when asked.
        /// </summary>
        public void SaveAsProxy(MyConfigSection config, bool withUser)
        {
            var user = Credentials.Split(':');
            config.ProxySettings = new Proxy { UseProxy = true, HostWithPort = "127.0.0.1:" + Port, User = withUser ? user[0] : null, Password = user[1] };
            config.Save();
        }

        private async Task Serve()
        {
            while (true)
            {
                using (var client = await _listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var data = new List<byte>();
                    var buffer = new byte[8192];
                    string request;
                    int read;
                    do
                    {
                        read = await stream.ReadAsync(buffer, 0, buffer.Length);
                        data.AddRange(buffer.Take(read));
                        request = Encoding.UTF8.GetString(data.ToArray());
                    }
                    while (read > 0 && !IsWhole(request, data.Count));
                    lock (Requests)
                    {
                        Requests.Add(request);
                    }
                    var reply = _respond(request);
                    await stream.WriteAsync(reply, 0, reply.Length);
                }
            }
        }

        private static bool IsWhole(string request, int bytes)
        {
            var head = request.IndexOf("\r\n\r\n");
            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
            return head >= 0 && bytes - head - 4 >= (length.Success ? int.Parse(length.Groups[1].Value) : 0);
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// The saved settings of the test run, put back as they were when disposed.
    /// </summary>
    public sealed class SavedSettings : IDisposable
    {
        public readonly MyConfigSection Config = new MyConfigSection();
        private readonly Proxy _proxy;
        private readonly Guid _serial;
        private readonly Advert _advert;

        public SavedSettings()
        {
            Config.Reload();
            _proxy = Config.ProxySettings;
            _serial = Config.SerialNumber;
            _advert = Config.Advertisment;
        }

        public void Dispose()
        {
            Config.ProxySettings = _proxy;
            Config.SerialNumber = _serial;
            Config.Advertisment = _advert;
            Config.Save();
        }
    }
}
