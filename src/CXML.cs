using System;
using System.Xml;
using System.Xml.XPath;

namespace DradaRel
{
    /// <summary>
    /// Small helpers for reading attributes and child elements of XML nodes.
    /// </summary>
    public static class CXML
    {
        /// <summary>
        /// Gives defaultValue when the node is null or has no such attribute.
        /// </summary>
        public static string getAttributeValue(XPathNavigator node, string name, string defaultValue)
        {
            if (node == null)
                return defaultValue;
            if (!attributeExists(node, name))
                return defaultValue;
            return node.GetAttribute(name, "");
        }

        public static bool attributeExists(XPathNavigator node, string name)
        {
            if (node == null)
                return false;
            XPathNavigator nav = node.Clone();
            return nav.MoveToAttribute(name, "");
        }

        public static string getNodeValue(XPathNavigator node, string childName)
        {
            return getNodeValue(node, childName, "");
        }

        /// <summary>
        /// Text of the first child element named childName, or defaultValue when there is none.
        /// </summary>
        public static string getNodeValue(XPathNavigator node, string childName, string defaultValue)
        {
            if (node == null)
                return defaultValue;
            XPathNodeIterator children = node.SelectChildren(childName, "");
            if (!children.MoveNext())
                return defaultValue;
            return children.Current.Value;
        }

        /// <summary>
        /// First child element of the node: on a document's navigator that is the document
        /// element, on an element (such as the xparams element of a saved configuration) the root
        /// it holds. Null when there is none.
        /// </summary>
        public static XPathNavigator getRootNode(XPathNavigator node)
        {
            XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);
            if (!children.MoveNext())
                return null;
            return children.Current.Clone();
        }

        public static XmlNode getRootNode(XmlDocument doc)
        {
            return doc.DocumentElement;
        }

        /// <summary>
        /// First child element named name, or null.
        /// </summary>
        public static XmlNode getNodeByName(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Sets the attribute, adding it to the node when it is missing.
        /// </summary>
        public static void appendAttributeToNode(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }
            attribute.Value = value;
        }
    }
}
