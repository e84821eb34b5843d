/*
 * A command-line driver that runs one feature picked by the first argument. It can fetch a page,
 * turn an HTML file into XML, save or clear the proxy setting, load or click the advert, or count
 * query words in snippets read from a tab-separated file. Each case builds its own objects and
 * prints what it gets.
 */
using System;
using System.IO;
using System.Linq;
using DomainModel;
using Downloader;
using Services;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments FirstOrDefault yields null, which falls to the usage line; the
            // cases that read args[1] throw if the second argument is missing.
            switch (args.FirstOrDefault())
            {
                case "page":
                    Console.WriteLine(new PageLoader().GetPage(new Uri(args[1])));
                    break;
                case "xml":
                    Console.WriteLine(new HtmlToXml().ToXml(File.ReadAllText(args[1])));
                    break;
                case "proxy":
                    var config = new MyConfigSection();
                    config.Reload();
                    // "off" stores a default Proxy, whose UseProxy is false. User and password are
                    // optional, since ElementAtOrDefault gives null past the end, so "proxy
                    // h:8080" saves no credentials.
                    config.ProxySettings = args[1] == "off" ? new Proxy() : new Proxy
                    {
                        UseProxy = true,
                        HostWithPort = args[1],
                        User = args.ElementAtOrDefault(2),
                        Password = args.ElementAtOrDefault(3)
                    };
                    config.Save();
                    break;
                case "advert":
                    var advertisment = new Advertisment();
                    // The handler is attached before Load so that a change raised during loading
                    // is printed.
                    advertisment.AdvertismentChanged += (s, e) => Console.WriteLine("AdvertismentChanged");
                    advertisment.Load();
                    var advert = advertisment.Get();
                    Console.WriteLine("Id: {0}\nText: {1}\nUrl: {2}\nImage: {3}", advert.Id, advert.Text, advert.Url, advert.Image);
                    break;
                case "click":
                    new Advertisment().Click();
                    break;
                case "search":
                    var result = new SearchEngineResult { SearchString = args[1] };
                    // Lines without a tab are skipped; the first field is the title, the second
                    // the text, and any later fields are ignored.
                    foreach (var line in File.ReadAllLines(args[2]).Where(l => l.Contains('\t')))
                    {
                        var parts = line.Split('\t');
                        result.Snippeds.Add(new Snipped { Title = parts[0], Text = parts[1] });
                    }
                    // The five counting calls are chained, each filling its own counts on the same
                    // result.
                    new Search().WordTitleCount(result).WordTitleCountN(result).WordTitleCountAll(result).WordSnippedCount(result).WordSnippedCountN(result);
                    foreach (var s in result.Snippeds)
                    {
                        Console.WriteLine("{0}\n  title: {1}, any word: {2}, all words: {3}; text: {4}, any word: {5}",
                            s.Title, s.WordTitleCount, s.WordTitleCountN, s.WordTitleCountAll, s.WordTextCount, s.WordTextCountN);
                    }
                    break;
                default:
                    Console.WriteLine("usage: example page URL | xml FILE | proxy HOST:PORT [USER PASSWORD] | proxy off | advert | click | search QUERY FILE");
                    break;
            }
        }
    }
}
