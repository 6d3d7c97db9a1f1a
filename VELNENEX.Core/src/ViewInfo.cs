/*
 * Holds the settings that identify a view: tool and dictionary names, style, prefix, type and
 * source object IDs, and a view name. The constructor sets all seven fields, and each field has a
 * plain get/set property.
 */
using System.Reflection;
using Tools.General.Utils;

using Tools.General.Strings;
using Tools.General.Compress;

namespace VELNENEX.Core
{
  public class ViewInfo
  {
    string m_ToolName;
    string m_DictName;
    ObjectID m_StyleID;
    string m_Prefix;
    ObjectID m_TypeID;
    ObjectID m_originalID;
    string m_ViewName;

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public string ToolName { get => m_ToolName; set => m_ToolName = value; }
    public string DictName { get => m_DictName; set => m_DictName = value; }
    public ObjectID StyleID { get => m_StyleID; set => m_StyleID = value; }
    public string Prefix { get => m_Prefix; set => m_Prefix = value; }
    public ObjectID TypeID { get => m_TypeID; set => m_TypeID = value; }
    public ObjectID OriginalID { get => m_originalID; set => m_originalID = value; }
    public string ViewName { get => m_ViewName; set => m_ViewName = value; }

    /// <summary>
    /// Values are stored exactly as given, with no checks. The view name defaults to an empty
    /// string.
    /// </summary>
    public ViewInfo(string toolname, string dictname, ObjectID styleID, string prefix, ObjectID typeID, ObjectID originalID, string viewname = "")
    {
      this.m_ToolName = toolname;
      this.m_DictName = dictname;
      this.m_StyleID = styleID;
      this.m_Prefix = prefix;

      this.m_TypeID = typeID;
      this.m_originalID = originalID;
      this.m_ViewName = viewname;
    }
  }
}
