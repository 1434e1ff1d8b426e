/*
 * Stand-in for the editor host: the Qml document, a tree of elements, text and CDATA nodes that
 * is written through System.Xml. An element's xmlns attribute becomes its namespace, which its
 * children keep.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Elravo.Utils.Qml
{
    public enum IndentionMode
    {
        None,
        Spaces,
        Tabs,
    }

    public class QmlWriteSettings
    {
        public IndentionMode IndentionMode { get; set; } = IndentionMode.Tabs;

        public Encoding DeclarationEncoding { get; set; } = new UTF8Encoding(false);
    }

    public abstract class QmlNode
    {
        internal abstract void Write(XmlWriter aWriter, string aNamespace);
    }

    public class QmlTextNode : QmlNode
    {
        public QmlTextNode(string aText)
        {
            Text = aText;
        }

        public string Text { get; private set; }

        internal override void Write(XmlWriter aWriter, string aNamespace)
        {
            aWriter.WriteString(Text);
        }
    }

    public class QmlCDataNode : QmlNode
    {
        public QmlCDataNode(string aText)
        {
            Text = aText;
        }

        public string Text { get; private set; }

        internal override void Write(XmlWriter aWriter, string aNamespace)
        {
            aWriter.WriteCData(Text);
        }
    }

    public class QmlElementNode : QmlNode
    {
        public QmlElementNode(string aName)
        {
            Name = aName;
        }

        public string Name { get; private set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public List<QmlNode> Nodes { get; } = new List<QmlNode>();

        public void AddNode(QmlNode aNode)
        {
            Nodes.Add(aNode);
        }

        public void AddText(string aText)
        {
            Nodes.Add(new QmlTextNode(aText));
        }

        internal override void Write(XmlWriter aWriter, string aNamespace)
        {
            string lNamespace;
            if (!Attributes.TryGetValue("xmlns", out lNamespace))
                lNamespace = aNamespace;
            aWriter.WriteStartElement(Name, lNamespace);
            foreach (var lAttribute in Attributes)
            {
                if (lAttribute.Key != "xmlns")
                    aWriter.WriteAttributeString(lAttribute.Key, lAttribute.Value);
            }
            WriteNodes(aWriter, lNamespace);
            aWriter.WriteEndElement();
        }

        protected void WriteNodes(XmlWriter aWriter, string aNamespace)
        {
            foreach (var lNode in Nodes)
                lNode.Write(aWriter, aNamespace);
        }
    }

    public class QmlDocument : QmlElementNode
    {
        public QmlDocument() : base(null)
        {
        }

        public bool WriteXmlDeclaration { get; set; }

        public void SaveToFile(string aPath, QmlWriteSettings aSettings)
        {
            using (var lStream = File.Create(aPath))
                Save(lStream, aSettings);
        }

        public void SaveToStream(Stream aStream)
        {
            Save(aStream, new QmlWriteSettings());
        }

        public void WriteTo(TextWriter aWriter, QmlWriteSettings aSettings)
        {
            using (var lWriter = XmlWriter.Create(aWriter, CreateSettings(aSettings)))
                Write(lWriter);
        }

        private void Save(Stream aStream, QmlWriteSettings aSettings)
        {
            var lSettings = CreateSettings(aSettings);
            lSettings.CloseOutput = false;
            using (var lWriter = XmlWriter.Create(aStream, lSettings))
                Write(lWriter);
        }

        private XmlWriterSettings CreateSettings(QmlWriteSettings aSettings)
        {
            return new XmlWriterSettings
            {
                Encoding = aSettings.DeclarationEncoding ?? new UTF8Encoding(false),
                OmitXmlDeclaration = !WriteXmlDeclaration,
                Indent = aSettings.IndentionMode != IndentionMode.None,
                IndentChars = aSettings.IndentionMode == IndentionMode.Tabs ? "\t" : "  ",
            };
        }

        private void Write(XmlWriter aWriter)
        {
            if (WriteXmlDeclaration)
                aWriter.WriteStartDocument();
            WriteNodes(aWriter, string.Empty);
            aWriter.WriteEndDocument();
        }
    }
}
