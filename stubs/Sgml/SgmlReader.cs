// Stand-in for the Sgml library's SgmlReader, which no registry here serves: only the members that
// HtmlToXml calls. HtmlAgilityPack parses the loose HTML, and the page is handed on as well-formed XML
// built from its node tree: one root element, names folded, entities decoded, whitespace kept.
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace Sgml
{
    /// <summary>
    /// The Sgml library's enum also has ToUpper, which this stub lacks.
    /// </summary>
    public enum CaseFolding
    {
        None,
        ToLower
    }

    public class SgmlReader : XmlReader
    {
        private XmlReader _reader;

        public string DocType { get; set; }
        public bool IgnoreDtd { get; set; }
        /// <summary>
        /// DocType, IgnoreDtd and WhitespaceHandling are stored but never read in this stub, so
        /// setting them changes nothing, unlike the Sgml library, which uses them to choose a DTD
        /// and to drop whitespace.
        /// </summary>
        public WhitespaceHandling WhitespaceHandling { get; set; }
        public CaseFolding CaseFolding { get; set; }
        public TextReader InputStream { get; set; }

        private XmlReader Reader
        {
            get
            {
                if (_reader == null)
                {
                    var html = new HtmlDocument();
                    // The whole InputStream is read on the first member access, unlike the
                    // library's reader, which parses as it reads.
                    html.LoadHtml(InputStream.ReadToEnd());
                    var top = html.DocumentNode.ChildNodes
                        .Where(n => n.NodeType == HtmlNodeType.Element || (n.NodeType == HtmlNodeType.Text && !string.IsNullOrWhiteSpace(n.InnerText)))
                        .ToList();
                    var root = top.Count == 1 && top[0].NodeType == HtmlNodeType.Element
                        ? Node(top[0])
                        : new XElement("html", html.DocumentNode.ChildNodes.Where(n => n.NodeType != HtmlNodeType.Comment).Select(Node));
                    _reader = new XDocument(root).CreateReader();
                }
                return _reader;
            }
        }

        private XNode Node(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                return new XText(WebUtility.HtmlDecode(((HtmlTextNode)node).Text));
            }
            return new XElement(
                FoldName(node.Name, node.OriginalName),
                node.Attributes.Where(a => !a.Name.StartsWith("xmlns"))
                    .GroupBy(a => FoldName(a.Name, a.OriginalName))
                    .Select(g => new XAttribute(g.Key, WebUtility.HtmlDecode(g.First().Value ?? ""))),
                node.ChildNodes.Where(n => n.NodeType != HtmlNodeType.Comment).Select(Node));
        }

        private XName FoldName(string lower, string original)
        {
            return XmlConvert.EncodeLocalName(CaseFolding == CaseFolding.ToLower ? lower : original);
        }

        public override int AttributeCount => Reader.AttributeCount;
        public override string BaseURI => Reader.BaseURI;
        public override int Depth => Reader.Depth;
        public override bool EOF => Reader.EOF;
        public override bool IsEmptyElement => Reader.IsEmptyElement;
        public override string LocalName => Reader.LocalName;
        public override string NamespaceURI => Reader.NamespaceURI;
        public override XmlNameTable NameTable => Reader.NameTable;
        public override XmlNodeType NodeType => Reader.NodeType;
        public override string Prefix => Reader.Prefix;
        public override ReadState ReadState => Reader.ReadState;
        public override string Value => Reader.Value;
        public override string GetAttribute(int i) => Reader.GetAttribute(i);
        public override string GetAttribute(string name) => Reader.GetAttribute(name);
        public override string GetAttribute(string name, string namespaceURI) => Reader.GetAttribute(name, namespaceURI);
        public override string LookupNamespace(string prefix) => Reader.LookupNamespace(prefix);
        public override bool MoveToAttribute(string name) => Reader.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => Reader.MoveToAttribute(name, ns);
        public override bool MoveToElement() => Reader.MoveToElement();
        public override bool MoveToFirstAttribute() => Reader.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => Reader.MoveToNextAttribute();
        public override bool Read() => Reader.Read();
        public override bool ReadAttributeValue() => Reader.ReadAttributeValue();
        public override void ResolveEntity() => Reader.ResolveEntity();
    }
}
