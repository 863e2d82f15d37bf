/*
 * Small helpers for reading attributes and selecting nodes by XPath from System.Xml nodes, and for
 * rendering a document as indented text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace ParentConnectionMobile
{
  public static class XmlUtilities
  {
    public static string GetAttributeValue(XmlNode node, string attributeName)
    {
      return GetAttributeValue(node, attributeName, null);
    }

    public static string GetAttributeValue(XmlNode node, string attributeName, string defaultValue)
    {
      // Attribute names match ignoring case, and the first match wins. The node must have a
      // non-null Attributes collection, as element nodes do.
      foreach (XmlAttribute attr in node.Attributes)
      {
        if (String.Equals(attr.Name, attributeName, StringComparison.OrdinalIgnoreCase))
        {
          return attr.Value;
        }
      }
      return defaultValue;
    }

    public static XmlNodeList SelectNodes(XmlNode node, string xpath)
    {
      return node.SelectNodes(xpath);
    }

    public static XmlNode SelectSingleNode(XmlNode node, string xpath)
    {
      return node.SelectSingleNode(xpath);
    }

    public static string DocumentToString(XmlDocument doc)
    {
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.IndentChars = "  ";
      settings.NewLineChars = "\r\n";
      // Replace turns line breaks inside the content into the CRLF set above.
      settings.NewLineHandling = NewLineHandling.Replace;
      // The using block disposes the writer, which flushes everything into the builder before it
      // is read.
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        doc.Save(writer);
      }
      return sb.ToString();
    }
  }
}
