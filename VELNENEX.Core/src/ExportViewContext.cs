/*
 * Writes objects in view form through the XportContext base, using anonymous IDs and no
 * reference-count threshold for symbolic names. Only external entries that have a symbolic name
 * are written as Define elements, sorted by that name. Each object's body comes from its complex
 * type's view export.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace VELNENEX.Core {
  public class ExportViewContext : XportContext {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public ExportViewContext(IRepository repository, string filepath) : base(repository, filepath, ExportOptions.AnonymousIDs) {

      // disable reference count for PropertyType. Set Lower
      // Limit to 0, because symolic Names are set in a fix list
      // only referenced objects are exported.
      m_SymbolizeRefCountLimit = 0;
    }

    protected override void ExportNames(IEnumerable<Entry> names) {
      var filteredNames = from entry in names
                          where !string.IsNullOrEmpty(entry.SymbolicName)
                                && entry.External
                          orderby entry.SymbolicName
                          select entry;
      foreach (Entry entry in filteredNames) {
        Writer.WriteStartElement("Define");
        Writer.WriteAttributeString("Name", entry.SymbolicName);
        Writer.WriteAttributeString("ID", entry.ObjectID.ToString());
        Writer.WriteEndElement(); // Define
      }
    }

    /// <summary>
    /// A null object writes nothing. The topobject flag does not change the output here.
    /// </summary>
    protected override void ExportObject(Object obj, bool topobject) {
      if (obj == null) {
        return;
      }
      Writer.WriteComment("   ");
      Writer.WriteStartElement("Object");
      Writer.WriteAttributeString("Name", obj.Name);
      Writer.WriteAttributeString("ID", GetReference(obj.ObjectID));
      Writer.WriteAttributeString("Class", GetReference(obj.Class));

      obj._ComplexType._ExportViewComplex(this, obj._Property);

      Writer.WriteEndElement();
    }
  }

}
