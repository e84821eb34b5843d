/*
 * Downloads a web page as text, optionally through a configured proxy, and separately turns HTML
 * strings into XDocument trees. GetPage first fetches the page through PageString as UTF-8 and
 * looks for a charset declaration in a meta tag. If that declaration names a different registered
 * encoding, it fetches the page a second time with that encoding. The constructor must run before
 * any fetch: it registers the code-page encodings and loads the settings that PageString reads for
 * the proxy on every request.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using DomainModel;
using System.IO.Compression;
using System.Xml.Linq;
using System.Xml;
using Sgml;

namespace Downloader
{
    public class HtmlToXml
    {
        /// <summary>
        /// Parses leniently, ignoring any DTD, keeping all whitespace and lowercasing names; null
        /// or blank input, or any parse error, yields an empty XDocument, and an error first writes
        /// the message and the input to the console.
        /// </summary>
        public XDocument ToXml(string val)
        {
            if (!string.IsNullOrWhiteSpace(val))
            {
                using (SgmlReader reader = new SgmlReader())
                {
                    try
                    {
                        reader.DocType = "HTML";
                        reader.IgnoreDtd = true;
                        reader.WhitespaceHandling = WhitespaceHandling.All;
                        reader.CaseFolding = CaseFolding.ToLower;
                        reader.InputStream = new StringReader(val);
                        return XDocument.Load(reader);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(val);
                        Console.WriteLine("================end=======================");
                        return new XDocument();
                    }
                }
            }

            return new XDocument();
        }
    }
    public class PageLoader : IDisposable
    {
        private MyConfigSection _config = new MyConfigSection();

        public PageLoader()
        {
            // Without this provider, legacy code pages would be missing from
            // Encoding.GetEncodings, so charsets naming them could not be matched.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _config.Reload();
        }

        /// <summary>
        /// Получение код страницы по ссылке
        /// </summary>
        /// <param name="url">ссылка на страницу</param>
        /// <returns>код страницы по ссылке</returns>
        public string GetPage(Uri url)
        {
            try
            {
                bool needRefresh = false;
                var currentEnc = Encoding.UTF8;
                var pageContent = PageString(url, currentEnc);
                // Splitting the lowercased content on '<' gives fragments that each begin with a
                // tag name; those starting with "m" and containing "charset" are taken as meta
                // tags, e.g. `meta charset="x">` becomes `<meta charset="x"></meta>`.
                var chToStrArray = pageContent.ToLower().Split('<');
                var charsetList = chToStrArray.Where(c => c.Trim().StartsWith("m")).Where(c => c.IndexOf("charset") > -1).Select(c => "<" + c + "</meta>").ToList();
                if (charsetList.Count > 0)
                {
                    // Only the first candidate is checked; every encoding whose lowercased name
                    // occurs in it replaces the current one, so the last match in GetEncodings
                    // order wins, and any change triggers the second request.
                    foreach (var item in Encoding.GetEncodings())
                    {
                        if (charsetList[0].IndexOf(item.Name.ToLower()) > -1 && currentEnc != item.GetEncoding())
                        {
                            currentEnc = item.GetEncoding();
                            needRefresh = true;
                        }
                    }
                }

                if (needRefresh)
                {
                    pageContent = PageString(url, currentEnc);
                }

                return pageContent;
            }
            catch (Exception ex)
            {
                // Failures come back as the exception message in place of page text.
                return ex.Message;
            }
        }
        private string PageString(Uri url, Encoding enc)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Timeout is in milliseconds: the framework's default of 100 seconds.
                req.Timeout = 100000;

                // Missing proxy settings fall back to a new Proxy instance.
                Proxy proxyHosting = _config.ProxySettings == null ? new Proxy() : _config.ProxySettings;

                if (proxyHosting.UseProxy)
                {
                    req.Proxy = new WebProxy(proxyHosting.HostWithPort);
                    if (!string.IsNullOrEmpty(proxyHosting.User))
                    {
                        string u = "";
                        string d = "";
                        if (proxyHosting.User.Split('\\').Count() > 1)
                        {
                            u = proxyHosting.User.Split('\\')[1];
                            d = proxyHosting.User.Split('\\')[0];
                        }
                        else
                        {
                            u = proxyHosting.User;
                        }
                        req.Proxy.Credentials = new NetworkCredential(u, proxyHosting.Password, d);
                    }
                }

                using var resp = (HttpWebResponse)req.GetResponse();
                Stream respStream = resp.GetResponseStream();

                // The stream is wrapped according to the Content-Encoding header.
                if (resp.ContentEncoding.ToLower().Contains("gzip"))
                {
                    respStream = new GZipStream(respStream, CompressionMode.Decompress);
                }
                else if (resp.ContentEncoding.ToLower().Contains("deflate"))
                {
                    respStream = new DeflateStream(respStream, CompressionMode.Decompress);
                }

                using StreamReader readerStream = new StreamReader(respStream, enc);
                return readerStream.ReadToEnd();

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public void Dispose()
        {
            // Only the configuration reference is dropped, because each response is already
            // disposed inside PageString.
            _config = null;
        }
    }
}
