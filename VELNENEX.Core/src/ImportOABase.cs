/*
 * Object type that carries a BaseClass object ID, stored in a value property created on first
 * access from _fieldID_BaseClass. It also has helpers that write lines to a text file. OpenOACD
 * must run before WriteOACD and CloseOACD; until it does, writes are dropped. PostProcessing is an
 * empty hook for subclasses.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.ObjectAccess;
using VELNENEX.Core.PropertyTypeEvents.ValueProperty;

namespace VELNENEX.Core
{
    public class ImportOABase : Object
    {
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly ObjectID _ClassID = new ObjectID("25E00F84-C988-47E9-AF3D-2966D204C436");
		public static readonly Guid _fieldID_BaseClass = new Guid("53FB7758-665D-432B-BD9F-B4750E2F9B3A");

		private StreamWriter Writer;
		/// <summary>
		/// UTF-8 with a byte order mark written at the start of each new file.
		/// </summary>
		Encoding encoding = new UTF8Encoding(true);
		public ImportOABase(IComplexProperty parent) : base(parent)
        {
        }

        public virtual void PostProcessing(ImportOAContext context)
        {

        }

    //--- Create OACD File -----------------------------------------------------------------------

	public virtual string OpenOACD(string path, string name)
	{
		// Returns null without creating a file when either part is empty. Example: path A\B and
		// name C give A.B.C.OACD, resolved against the current directory; FileInfo.Create
		// overwrites an existing file.
		if (string.IsNullOrEmpty(path)) return null ;
		if (string.IsNullOrEmpty(name)) return null ;
		string filename =  path.Replace('\\', '.') + '.' + name + ".OACD";
		FileInfo fi = new FileInfo(filename);
		Stream fo = fi.Create();
		Writer = new StreamWriter(fo, encoding) ;
		return filename ;
	}

	public virtual void WriteOACD(string line)
	{
		if (Writer != null) Writer.WriteLine(line) ;
	}

    public virtual void CloseOACD()
	{
		if (Writer != null) Writer.Close();
		if (Writer != null) Writer.Dispose();
	}

    #region Property _prop_BaseClass

    private IValueProperty<ObjectID> _m_prop_BaseClass = null;

    public virtual IValueProperty<ObjectID> _prop_BaseClass
    {
        get
        {
            if (_m_prop_BaseClass == null)
                _CreateProperty(_fieldID_BaseClass, ref _m_prop_BaseClass);
            return _m_prop_BaseClass;
        }
        set
        {
            _m_prop_BaseClass = value;
        }
    }

    public ObjectID BaseClass
    {
      get { return _prop_BaseClass.Value; }
      set { _prop_BaseClass.Value = value; }
    } 

    #endregion
}
}
