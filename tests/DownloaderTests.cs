/*
 * Tests HTML-to-XML conversion and page loading against a local TestServer: charset decoding, a
 * delayed reply, a closed port and a proxy that asks for Basic credentials. The PageLoader tests
 * are in the settings collection with the other tests that change the saved proxy, so xUnit runs
 * them one at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Downloader;
using Xunit;

namespace Tests
{
    public class HtmlToXmlTests
    {
        [Fact]
        public void LooseHtmlBecomesXmlWithLowerCaseNamesAndDecodedText()
        {
            // This input has an unclosed P and BR and mismatched close tags; the expected tree has
            // lower-case names and the entity decoded.
            var doc = new HtmlToXml().ToXml("<HTML><BODY><P CLASS=a>Tom &amp; Jerry<BR><DIV>end</body></html>");

            Assert.Equal("html", doc.Root.Name.LocalName);
            var p = doc.Descendants("p").Single();
            Assert.Equal("a", (string)p.Attribute("class"));
            Assert.Equal("Tom & Jerry", ((XText)p.FirstNode).Value);
            Assert.Equal("end", doc.Descendants("div").Single().Value);
            // Whitespace-only input is expected to give a document with no root.
            Assert.Null(new HtmlToXml().ToXml("  ").Root);
        }
    }

    [Collection("settings")]
    public class PageLoaderTests
    {
        private const string Russian = "Привет, мир";

        [Fact]
        public void PageComesBackInItsDeclaredCharset()
        {
            // Code page 1251 comes from CodePagesEncodingProvider, because .NET Core has no
            // built-in 1251 encoding. The first page names its charset only in a meta tag, and the
            // second names none and is UTF-8.
            var cp1251 = CodePagesEncodingProvider.Instance.GetEncoding(1251);
            using (var server = new TestServer(r => TestServer.Reply("200 OK", r.StartsWith("GET /1251")
                ? cp1251.GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\"></head><body>" + Russian + "</body></html>")
                : Encoding.UTF8.GetBytes("<p>" + Russian + "</p>"))))
            {
                var loader = new PageLoader();
                Assert.Contains("<body>" + Russian + "</body>", loader.GetPage(new Uri($"http://127.0.0.1:{server.Port}/1251")));
                Assert.Equal("<p>" + Russian + "</p>", loader.GetPage(new Uri($"http://127.0.0.1:{server.Port}/utf8")));
            }
        }

        [Fact]
        public void SlowPageComesBackWhole()
        {
            using (var server = new TestServer(r =>
            {
                // The half-second delay checks that GetPage waits for the whole body.
                Thread.Sleep(500);
                return TestServer.Reply("200 OK", Encoding.UTF8.GetBytes("slow page"));
            }))
            {
                Assert.Equal("slow page", new PageLoader().GetPage(new Uri($"http://127.0.0.1:{server.Port}/")));
            }
        }

        [Fact]
        public void UnreachableAddressComesBackAsErrorMessage()
        {
            // Binding to port 0 and stopping again gives a port that is most likely closed.
            // GetPage is expected to return the refusal text rather than throw.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Contains("refused", new PageLoader().GetPage(new Uri($"http://127.0.0.1:{port}/")));
        }

        [Fact]
        public void RequestGoesThroughProxyWithCredentials()
        {
            using (var settings = new SavedSettings())
            using (var proxy = new TestServer(TestServer.Proxy(r => TestServer.Reply("200 OK", Encoding.UTF8.GetBytes("proxied")))))
            {
                proxy.SaveAsProxy(settings.Config, true);

                Assert.Equal("proxied", new PageLoader().GetPage(new Uri("http://page.example/a?b=1")));
                // Through a proxy the request line carries the full address. Two requests mean one
                // 407 challenge followed by one retry with credentials.
                Assert.StartsWith("GET http://page.example/a?b=1 HTTP/1.1", proxy.Requests[0]);
                Assert.Equal(2, proxy.Requests.Count);
            }
        }
    }
}
