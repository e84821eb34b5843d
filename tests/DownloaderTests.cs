using System.Linq;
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
            var doc = new HtmlToXml().ToXml("<HTML><BODY><P CLASS=a>Tom &amp; Jerry<BR><DIV>end</body></html>");

            Assert.Equal("html", doc.Root.Name.LocalName);
            var p = doc.Descendants("p").Single();
            Assert.Equal("a", (string)p.Attribute("class"));
            Assert.Equal("Tom & Jerry", ((XText)p.FirstNode).Value);
            Assert.Equal("end", doc.Descendants("div").Single().Value);
            Assert.Null(new HtmlToXml().ToXml("  ").Root);
        }
    }
}
