/*
 * Test helpers. A loopback HTTP server handles one connection at a time, records each request and
 * replies with bytes built by Reply. A wrapper turns a responder into a proxy that demands Basic
 * credentials, and a settings snapshot is written back on dispose. SaveAsProxy points the saved
 * proxy setting at the server, so the code under test sends its requests there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DomainModel;

namespace Tests
{
    // An HTTP server on 127.0.0.1 for the tests: it keeps each request, head and body, and answers it
    // with what the test makes of it.
    public sealed class TestServer : IDisposable
    {
        private const string User = @"domain\name", Password = "secret";
        /// <summary>
        /// Port 0 lets the OS pick a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, byte[]> _respond;
        /// <summary>
        /// Each entry is the header lines joined with CRLF, followed by the body. Serve adds
        /// entries under a lock on this list.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public TestServer(Func<string, byte[]> respond)
        {
            _respond = respond;
            _listener.Start();
            // Serve keeps accepting connections in the background for the server's life.
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public static byte[] Reply(string status, byte[] body, string headers = "")
        {
            // Content-Length and Connection: close tell the client where the body ends. Each extra
            // header must end in CRLF, as Proxy's Proxy-Authenticate line does.
            var head = $"HTTP/1.1 {status}\r\n{headers}Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
            return Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
        }

        // A proxy that asks for Basic credentials until it gets User and Password.
        public static Func<string, byte[]> Proxy(Func<string, byte[]> respond)
        {
            var header = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
            // A request without exactly this header line gets 407, which makes the client resend
            // with credentials.
            return r => r.Contains(header) ? respond(r) : Reply("407 Proxy Authentication Required", new byte[0], "Proxy-Authenticate: Basic realm=\"test\"\r\n");
        }

        public void SaveAsProxy(MyConfigSection config, bool withUser)
        {
            // With withUser false, the user is null while the password stays set.
            config.ProxySettings = new Proxy { UseProxy = true, HostWithPort = "127.0.0.1:" + Port, User = withUser ? User : null, Password = Password };
            config.Save();
        }

        private async Task Serve()
        {
            while (true)
            {
                using (var client = await _listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    var request = new StringBuilder();
                    var length = 0;
                    // Header lines are read up to the blank line that ends the head, or up to the
                    // end of the stream.
                    for (var line = await reader.ReadLineAsync(); !string.IsNullOrEmpty(line); line = await reader.ReadLineAsync())
                    {
                        request.Append(line + "\r\n");
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            // 15 is the length of "Content-Length:", and int.Parse accepts the
                            // leading space.
                            length = int.Parse(line.Substring(15));
                        }
                    }
                    // The body is read through the same StreamReader, which may already hold part
                    // of it in its buffer.
                    var body = new char[length];
                    if (length > 0)
                    {
                        await reader.ReadBlockAsync(body, 0, length);
                    }
                    lock (Requests)
                    {
                        Requests.Add(request.Append(body).ToString());
                    }
                    // Each connection gets one reply and is then closed by the using block,
                    // matching Connection: close.
                    var reply = _respond(Requests.Last());
                    await stream.WriteAsync(reply, 0, reply.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    // The saved settings of the test run, put back as they were when disposed.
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

        /// <summary>
        /// The snapshot is written back and saved, so anything a test saved through other
        /// MyConfigSection instances is replaced.
        /// </summary>
        public void Dispose()
        {
            Config.ProxySettings = _proxy;
            Config.SerialNumber = _serial;
            Config.Advertisment = _advert;
            Config.Save();
        }
    }
}
