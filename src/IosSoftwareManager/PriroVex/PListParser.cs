using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PriroVex
{
    /// <summary>
    /// An XML property list read into a dictionary. Nested dicts are PListParsers, arrays are
    /// List&lt;dynamic&gt;, strings are string, integers long, reals double, true/false bool,
    /// dates DateTime (UTC) and data byte[].
    /// </summary>
    class PListParser : Dictionary<string, dynamic>
    {
        public PListParser(string file)
        {
            // The DOCTYPE is skipped, so the DTD is never fetched.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                parseDict(XDocument.Load(reader).Root.Element("dict"));
            }
        }

        private PListParser(XElement dict)
        {
            parseDict(dict);
        }

        // A dict's children alternate <key> and value.
        private void parseDict(XElement dict)
        {
            List<XElement> nodes = dict.Elements().ToList();
            for (int i = 0; i + 1 < nodes.Count; i += 2)
            {
                this[nodes[i].Value] = parseValue(nodes[i + 1]);
            }
        }

        private static object parseValue(XElement node)
        {
            switch (node.Name.LocalName)
            {
                case "dict": return new PListParser(node);
                case "array": return node.Elements().Select(parseValue).ToList();
                case "string": return node.Value;
                case "integer": return Int64.Parse(node.Value, CultureInfo.InvariantCulture);
                case "real": return Double.Parse(node.Value, CultureInfo.InvariantCulture);
                case "true": return true;
                case "false": return false;
                case "date": return DateTime.Parse(node.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                case "data": return Convert.FromBase64String(node.Value);
                default: throw new FormatException("unknown plist element " + node.Name.LocalName);
            }
        }
    }
}
