/*
 * Reads a type's summary from the XML documentation file next to its assembly, loading each file
 * only once.
 */
using ZALDEDEX.Quantities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace ZALDEDEX {
    public static class TypeExtension {
		private static readonly char[] TrimChars = new char[] { ' ', '.', '\n', '\r' };
		private static readonly Dictionary<string, XmlDocument> XmlDocs = new Dictionary<string, XmlDocument>();
		private static XmlNode GetDocOf(Type type) {   // called only from GetDocSummary
			if(!XmlDocs.ContainsKey(type.Assembly.Location)) {
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(Path.ChangeExtension(type.Assembly.Location, "xml"));
				XmlDocs.Add(type.Assembly.Location, xmlDoc);
			}
			foreach (XmlNode node in XmlDocs[type.Assembly.Location].SelectNodes("/doc/members/member")) {
				// Nested types appear with '.' instead of '+', e.g. T:Outer.Inner; no match
				// returns null.
				if("T:" + type.FullName.Replace('+', '.') == node.Attributes["name"].Value) {
                    return node;
                }
            }
            return null;
		}
		public static string GetDocSummary(this Type type) {
			// Trims spaces, dots and line breaks at both ends, then folds each line break and its
			// surrounding whitespace into one space.
			return Regex.Replace(GetDocOf(type)["summary"].InnerText.Trim(TrimChars), @"\s*(\r\n?|\n)\s*", " ");
		}
	}
}
