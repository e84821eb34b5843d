/*
 * Tests the Search word counts on two Russian snippets, and the advert client against a TestServer
 * that acts as a proxy or a plain server. The advert tests change the saved serial and proxy, so
 * SavedSettings puts them back, and the settings collection keeps these tests from running
 * alongside the PageLoader tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DomainModel;
using Services;
using Xunit;

namespace Tests
{
    public class SearchTests
    {
        [Fact]
        public void CountsStemmedWordsInTitlesAndTexts()
        {
            // The expected values trace as follows. The first text counts 2 because "книгу" and
            // "книги" share a stem. The second title holds only "книги", so only its any-word
            // count is 1.
            var result = new SearchEngineResult
            {
                SearchString = "купить книги",
                Snippeds = new List<Snipped>
                {
                    new Snipped { Title = "Купить книги дёшево", Text = "Купить книгу или купить книги" },
                    new Snipped { Title = "Новые книги", Text = "О погоде" }
                }
            };

            new Search().WordTitleCount(result).WordTitleCountN(result).WordTitleCountAll(result).WordSnippedCount(result).WordSnippedCountN(result);

            var first = result.Snippeds[0];
            var second = result.Snippeds[1];
            Assert.Equal(new[] { 1, 1, 1, 2, 1 }, new[] { first.WordTitleCount, first.WordTitleCountN, first.WordTitleCountAll, first.WordTextCount, first.WordTextCountN });
            Assert.Equal(new[] { 0, 1, 0, 0, 0 }, new[] { second.WordTitleCount, second.WordTitleCountN, second.WordTitleCountAll, second.WordTextCount, second.WordTextCountN });
            // The result-level any-word title count is 1 although both snippets have 1, so these
            // totals are not sums over the snippets.
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { result.WordTitleCount, result.WordTitleCountN, result.WordTitleCountAll, result.WordSnippedCount, result.WordSnippedCountN });
        }
    }

    [Collection("settings")]
    public class AdvertismentTests
    {
        private static readonly byte[] Banner = { 1, 2, 3 };

        [Fact]
        public void LoadThroughProxyCachesAdvertAndBanner()
        {
            using (var settings = new SavedSettings())
            using (var proxy = new TestServer(TestServer.Proxy(r => TestServer.Reply("200 OK", r.StartsWith("GET http://license.example/b.gif") ? Banner
                : Encoding.UTF8.GetBytes("<advert><id>7</id><banner>http://license.example/b.gif</banner><text>Buy</text><link>http://shop.example/</link></advert>")))))
            {
                var serial = Guid.NewGuid();
                settings.Config.SerialNumber = serial;
                proxy.SaveAsProxy(settings.Config, true);
                var advertisment = new Advertisment();
                var changed = false;
                advertisment.AdvertismentChanged += (s, e) => changed = true;

                advertisment.Load();

                Assert.True(changed);
                // Requests[0] is the try without credentials that got 407, so the credentialed
                // form post is the second request. Its body ends with the serial in N format (32
                // hex digits, no dashes) and the operation.
                Assert.StartsWith("POST http://license.example/advert/ ", proxy.Requests[1]);
                Assert.EndsWith("guid=" + serial.ToString("N") + "&operation=start", proxy.Requests[1]);
                // A fresh Advertisment returns what Load cached, with the banner written beside
                // the program as baner.gif.
                var advert = new Advertisment().Get();
                Assert.Equal(new[] { "7", "Buy", "http://shop.example/" }, new[] { advert.Id, advert.Text, advert.Url });
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "baner.gif", advert.Image);
                Assert.Equal(Banner, File.ReadAllBytes(advert.Image));
            }
        }

        [Fact]
        public void NewSerialIsSavedOnceAndClickPostsIt()
        {
            using (var settings = new SavedSettings())
            using (var proxy = new TestServer(r => TestServer.Reply("200 OK", new byte[0])))
            {
                // With the serial cleared to Guid.Empty, the first Advertisment is expected to
                // create a serial and save it, and a new MyConfigSection reads it back.
                settings.Config.SerialNumber = Guid.Empty;
                // This server is not wrapped in Proxy, so no challenge is sent and Click must make
                // exactly one request.
                proxy.SaveAsProxy(settings.Config, false);

                new Advertisment();
                var serial = new MyConfigSection().SerialNumber;
                new Advertisment().Click();

                Assert.NotEqual(Guid.Empty, serial);
                // The second Advertisment must keep the saved serial rather than make another.
                Assert.Equal(serial, new MyConfigSection().SerialNumber);
                Assert.EndsWith("guid=" + serial.ToString("N") + "&operation=click", Assert.Single(proxy.Requests));
            }
        }
    }
}
