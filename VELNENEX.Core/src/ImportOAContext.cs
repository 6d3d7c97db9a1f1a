/*
 * Reads OA text files into the object repository. A hand-written scanner turns the file into
 * ImportSymbol tokens, and a recursive-descent parser creates or reuses repository objects for
 * each OBJECT definition and fills their fields. Before parsing, the constructor loads INI
 * translation tables from a repository dictionary; these map class names, field names, enum values
 * and path keys to repository IDs. ImportOA opens the file, primes the scanner and runs
 * ImportMainPart. ComplexField members parse field values by calling back into the public _Import*
 * methods, which share one cursor (_symbol and its value fields). Objects marked EXPORTED are then
 * appended to the target container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using IniParser;
using IniParser.Model;
using IniParser.Parser;
using log4net;
using VELNENEX.Core.Types;
using DateTime = System.DateTime;
using static VELNENEX.Core.Types.Blob;
using Tools.General;
using Tools.General.Parser;
using Container = VELNENEX.Core.Types.Container;
using ObjectType = VELNENEX.Core.Types.ObjectType;

namespace VELNENEX.Core {
    /// <summary>
    /// One instance keeps its translation tables for its whole lifetime. Each ImportOA call clears
    /// only _ImportTable and _ObjectTable, so TempValues, TransferName, class translations and the
    /// cached path IDs carry over between files imported through the same instance.
    /// </summary>
    public class ImportOAContext {
        protected static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        private static Guid testGuid = new Guid ("36c0c19f-955b-446b-9467-830b90bfd372");

        private static readonly ObjectID EmptyID = new ObjectID ("EEEEEEEE-EEEE-EEEE-EEEE-EEEEEEEEEEEE");

        /// <summary>
        /// Records one named object from the file: the repository ID the name maps to and its class
        /// index. ForwardProperties is non-null only for entries made by a '{}' forward
        /// declaration. It collects ObjectID properties that referred to the object before its body
        /// was read; ImportObjectDefinition writes the final ID into them and then sets the list to
        /// null.
        /// </summary>
        private sealed class _ImportListEntry {
            public string ObjectName;
            public ObjectID ObjectID;
            public int ClassIndex;
            public List<IPropertyBase> ForwardProperties;
            public _ImportListEntry (string objectname, ObjectID objectid, int classIndex, bool forward = false) {
                this.ObjectName = objectname;
                this.ObjectID = objectid;
                this.ClassIndex = classIndex;
                if (forward) {
                    this.ForwardProperties = new List<IPropertyBase> ();
                } else {
                    this.ForwardProperties = null;
                }
            }
        }

        private sealed class _ItemTable {
            public Dictionary<string, ObjectID> itemsMap;

            /// <summary>
            /// A missing file leaves itemsMap null rather than empty, and _CreateExtended treats
            /// that as no match.
            /// </summary>
            public _ItemTable (string filename) {
                string sourceFullPath = Path.GetFullPath (filename);
                this.itemsMap = null;
                if (!File.Exists (filename)) {
                    Log.Error ("File " + sourceFullPath + " missing for Import in ItemTable");
                    return;
                }

                Log.Info ("Import ItemTable from file " + sourceFullPath);
                this.itemsMap = new Dictionary<string, ObjectID> ();
                // Read with the Windows code page 1250, the same as the translation INI files.
                using (TextReader reader = new StreamReader (sourceFullPath, Encoding.GetEncoding (1250))) {
                    string line;
                    while (null != (line = reader.ReadLine ())) {
                        if (string.IsNullOrEmpty (line))
                            continue;

                        if (line.StartsWith ("!"))
                            continue;

                        if (line.StartsWith (";"))
                            continue;

                        if (line.StartsWith ("#"))
                            continue;

                        // Only the first two '='-separated parts are used. The name is trimmed,
                        // and the ID text between the first '=' and any second '=' goes to
                        // ObjectID untrimmed. Lines without '=' are ignored, and a trimmed name
                        // that appears twice makes Dictionary.Add throw.
                        string[] words = line.Split (new char[] { '=' });
                        if (2 <= words.Length) {
                            ObjectID id = new ObjectID (words[1]);
                            this.itemsMap.Add (words[0].Trim (), id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Token kinds produced by _GetSymbol and _NextSymbol. _GetSymbol uses NoneSy for a comment
        /// and reads on, so it never returns NoneSy. Empty stands for an omitted value between two
        /// commas, and ForwardSy is the two-character '{}'. The keyword kinds come from
        /// _KeySymbols, and only while _KeySyms_sensitive is set.
        /// </summary>
        public enum ImportSymbol { /* import symbols from oa-files */
            NoneSy, IllegalSy, EofSy,
            Ident, Iconst, Uconst, Xconst, Rconst, Dconst,
            Sconst, Empty, Reference,
            LeftBrace, RightBrace, LeftParent, RightParent, Comma, Colon,
            SemiColon, StringConcat, StringNewline,
            ObjectSy, DictionarySy, ClassSy, TypeSy, ForwardSy, FindObjectSy, MainSy
            // OBJECT ,DICTIONARY, CLASS , TYPE , <>: , FIND , EXPORTED
        }

        // OA-Parser Fehlernummern:
        public enum MessageCode {
            /// <summary>
            /// Each code is a key into _ErrorMessage, which _Error and _Warning use to build the
            /// log text; _ImportTranslations gives every code an entry.
            /// </summary>
            OA_ERDBLCNST,
            OA_ERHEXCNST,
            OA_ERREALCNST,
            OA_ERULNGCNST,
            OA_QUOBEFEOL,
            OA_SYNINT,
            OA_SYNIVSYM,
            OA_SYNIDENT,
            OA_SYNLPAREN,
            OA_SYNRPAREN,
            OA_SYNCOLON,
            OA_OPNDASSCOM
        }

        /// <summary>
        /// Overlays two 32-bit words on one double so that a date written as two hex constants can
        /// be rebuilt bit for bit. _GetSymbol stores the first hex constant of a pair in I1 and the
        /// second in I0. On a little-endian platform I1 is the high word of D, so the pair 3FF00000
        /// and 0 gives D = 1.0, which _ImportDateTime passes to DateTime.FromOADate.
        /// </summary>
        [StructLayout (LayoutKind.Explicit)]
        public struct OADateTime {
            [FieldOffset (0)]
            public uint I0;
            [FieldOffset (4)]
            public uint I1;
            [FieldOffset (0)]
            public double D;
        }

        /// <summary>
        /// Open only during ImportOA; while it is null, _NextLine reports that there is no further
        /// line.
        /// </summary>
        private TextReader reader;

        /// <summary>
        /// Scanner cursor: _lineBuffer holds the current line and _linePosition the index of the
        /// next character to read. _endOfLine is set once the extra space after the line's last
        /// character has been delivered.
        /// </summary>
        private bool _endOfLine;
        private bool _endOfInput;
        private int _linePosition;
        private int _lineCount;
        private string _lineBuffer;
        /// <summary>
        /// _ch is the current character and _chU the same character with only ASCII a to z
        /// upper-cased. Case-insensitive tests, such as the 'X' of a hex prefix or the 'E' of an
        /// exponent, look at _chU.
        /// </summary>
        private char _ch;
        private char _chU; // _ch toupper
        private char _BackSlash = '\\';
        /// <summary>
        /// An identifier starts with a character from _IdentStart and continues with characters
        /// from _nextOfID. Both are tested against the upper-cased _chU, so lower-case ASCII
        /// letters qualify too, and the identifier is stored upper-cased.
        /// </summary>
        private string _IdentStart = "$_%ABCDEFGHIJKLMNOPQRSTUVWXYZ\u00C4\u00D6\u00DC";
        private string _nextOfID = "0123456789$_ABCDEFGHIJKLMNOPQRSTUVWXYZ\u00C4\u00D6\u00DC\u00DF";
        private string _Digits = "0123456789";
        private ImportSymbol _symbol;
        private string _ID; /* identifier, if symbol==ident */
        private string _Sval; /* S for ascii and s for wide, appropiate if text==string */
        private long _Ival; /* only if symbol==iconst */
        private ulong _Uval; /* only if symbol==uconst */
        private float _Rval; /* only if symbol==rconst */
        private double _Dval; /* only if symbol==dconst */
        /// <summary>
        /// Toggles between 0 and 1 as hex constants are read, so that consecutive Xconst symbols
        /// fill _DateTime.I1 and then _DateTime.I0.
        /// </summary>
        private int _QuadCount; /* 0..1 oldOA */
        private OADateTime _DateTime; /* if symbol==quadconst or oldOAdate */
        /// <summary>
        /// When false, _NextSymbol leaves keywords as Ident. ImportObjectDefinition clears it while
        /// reading an object body so that field names such as TYPE or CLASS are not taken as
        /// keywords.
        /// </summary>
        private bool _KeySyms_sensitive;
        public int LineCount {
            get {
                return _lineCount;
            }
        }

        private string _currentFieldName;
        public string CurrentFieldName {
            get { return _currentFieldName; }
        }

        private sealed class _FieldDefinition {
            public bool Extended;
            public Guid FieldID;
            public ObjectID SubClassID;
            public string SubObjectName;
            public Guid SubFieldID;
            public _ItemTable ItemTable;

            public _FieldDefinition (Guid fieldID, ObjectID subclassID = default (ObjectID), Guid subfieldID = default (Guid)) {
                this.FieldID = fieldID;
                this.SubClassID = subclassID;
                this.SubFieldID = subfieldID;
                this.Extended = false;
                this.SubObjectName = null;
                this.ItemTable = null;
            }
        }

        private string _CurrentUserPath;
        private StringBuilder _sb;
        private bool dumpNextSymbol;
        public bool DumpNextSymbol {
            get { return dumpNextSymbol; }
        }

        private Dictionary<char, ImportSymbol> _Operators; /* =[all constant or reserved standalone symbols] */
        private Dictionary<string, ImportSymbol> _KeySymbols; /* All big reserved words */
        private HashSet<ImportSymbol> _ObjectSymbols; /* Set of symbols in ObjectDeclaration part */
        private HashSet<ImportSymbol> _MainSymbols; /* Set of symbols in MainPart */
        private Dictionary<MessageCode, string> _ErrorMessage;

        /// <summary>
        /// Field name table for one translated class; ClassIndex is its key in _ClassIndexTable,
        /// counted from 1.
        /// </summary>
        private sealed class _ClassFieldsTable {
            public Dictionary<string, _FieldDefinition> FieldTable;
            public ObjectID ClassID;
            public int ClassIndex;

            public _ClassFieldsTable (int classIndex, ObjectID classID, Dictionary<string, _FieldDefinition> table) {
                this.ClassID = classID;
                this.FieldTable = table;
                this.ClassIndex = classIndex;
            }
        }

        /// <summary>
        /// Number of classes that have a field table. It is also the index of the last such class,
        /// since indices are assigned from 1 upward.
        /// </summary>
        private int ClassCounter;
        /// <summary>
        /// _ImportTable maps object names written in the file to their entries; a null entry marks
        /// a name whose class is ignored or unknown. _ObjectTable maps the repository IDs back to
        /// the same entries. Both are cleared at the start of each ImportOA.
        /// </summary>
        private Dictionary<ObjectID, _ImportListEntry> _ObjectTable;
        private Dictionary<string, _ImportListEntry> _ImportTable;
        private Dictionary<string, _ClassFieldsTable> _ClassEntryTable;
        private Dictionary<int, _ClassFieldsTable> _ClassIndexTable;
        private Dictionary<ObjectID, int> _ReverseClassIndexTable;
        /// <summary>
        /// Keys have the form '&lt;class object name&gt;\&lt;VALUE upper-cased&gt;'. The VALUES
        /// branch of _ImportTranslations builds them, and _ImportObjectID looks them up using the
        /// property type's name.
        /// </summary>
        private Dictionary<string, ObjectID> _EnumTable;
        /// <summary>
        /// Uses the same keys as _EnumTable. Each value is 'key=value' text, which _ImportObjectID
        /// splits and stores in TempValues when that enum value is used.
        /// </summary>
        private Dictionary<string, string> _EnumTempValues;
        private Dictionary<string, string> _PathTable; // Path, eg. System\Setup\HistoricalServer\Default\Channel
        private Dictionary<string, ObjectID> _PathIDTable; // PathID, eg. ObjectID of Object Channel
        /// <summary>
        /// Maps a sub class ID to the child object _CreateExtended created for it. It is cleared
        /// for each object definition, so all fields of one object that share a sub class write
        /// into one child object.
        /// </summary>
        private Dictionary<ObjectID, ObjectID> _SubObjects;
        /// <summary>
        /// Holds the values of dummy fields and enum temp values, keyed by field name or temp key.
        /// It is cleared at the start of every object definition, so _CompleteOAimport and
        /// PostProcessing see only the values of the object just read.
        /// </summary>
        public Dictionary<string, object> TempValues;
        /// <summary>
        /// Maps a class ID to the ID of a dictionary of existing objects, taken from a '#path'
        /// suffix in the COMPLEX section. An imported object of that class whose name matches one
        /// in the dictionary, ignoring case, is redirected to the existing object.
        /// </summary>
        private Dictionary<ObjectID, ObjectID> _PredefinedObjects;

        /// <summary>
        /// Maps an old class ID to the newly created class that replaces it. AddCreatedClass fills
        /// it, and ReplaceClasses applies it at the end of ImportMainPart.
        /// </summary>
        private Dictionary<ObjectID, ObjectID> _ClassTranslations;
        private HashSet<ObjectID> _CreatedClasses;

        /// <summary>
        /// Properties that are to receive the Name of the object with the mapped ID. _TransferName
        /// fills it, and ImportMainPart writes the names once all objects exist.
        /// </summary>
        private Dictionary<IPropertyBase, ObjectID> TransferName;
        protected IRepository m_Repository;
        protected ObjectID m_ACL;
        private const string UnknownID = "????????-????-????-????-????????????";
        private readonly string _importFilePath;
        private bool _showfieldinfo;
        private string m_ClassName;

        /// <summary>
        /// With a null repository the constructor returns at once and leaves every table null. If
        /// the translations cannot be loaded it also returns early, before _SubObjects, TempValues,
        /// TransferName and _sb are created.
        /// </summary>
        public ImportOAContext (IRepository repository, string translationsPath, string importFileName) {
            if (repository == null)
                return;

            this.m_Repository = repository;
            this._importFilePath = System.IO.Path.GetDirectoryName (System.IO.Path.GetFullPath (importFileName));
            // _CurrentUserPath becomes 'User\<dotted path of the user object>\'. _TranslatePath2ID
            // substitutes it for '%user%' in path table entries.
            IObjectProperty user = this.m_Repository.TryGetObject (m_Repository._Application.User);
            if (user != null)
                _CurrentUserPath = "User" + _BackSlash + user.ObjectValue._FullPath ('.') + _BackSlash;
            // On a newly built instance the tables are still null, so this branch always reaches
            // _ImportTranslations. That method returns early once both class tables exist.
            if (0 >= this.ClassCounter || this._ClassEntryTable == null || this._ClassIndexTable == null) {
                if (!_ImportTranslations (translationsPath))
                    return;
            }

            this._SubObjects = new Dictionary<ObjectID, ObjectID>();
            this.TempValues = new Dictionary<string, object>();
            this.TransferName = new Dictionary<IPropertyBase, ObjectID> ();
            this._QuadCount = 0;
            this._sb = new StringBuilder ();
        }

        /// <summary>
        /// Loads every TextFile in the repository dictionary at translationsPath as INI text. It
        /// builds the class, field, enum and path tables, then the scanner's operator and keyword
        /// tables, which are created only here. It returns false, leaving those tables unset, when
        /// the path is empty or does not name a dictionary. A file that fails to parse is logged
        /// and skipped.
        /// </summary>
        private bool _ImportTranslations (string translationsPath) {
            if (_ClassEntryTable != null && _ClassIndexTable != null)
                return true;

            if (string.IsNullOrEmpty (translationsPath)) {
                Log.Warn ("Empty path to translations");
                return false;
            }

            Log.Info (">>>>> Start Import translations from " + translationsPath + " >>>>");
            Dictionary root = this.m_Repository.tryGet<Dictionary> (this.m_Repository.Root);
            Dictionary dict = (root?._Locate (translationsPath, _BackSlash, false) as Dictionary);
            if (dict == null) {
                return false;
            }

            ClassCounter = 0;
            _ClassEntryTable = new Dictionary<string, _ClassFieldsTable> ();
            _ClassIndexTable = new CommandTable<int, _ClassFieldsTable> ();
            _ReverseClassIndexTable = new Dictionary<ObjectID, int> ();
            _EnumTable = new Dictionary<string, ObjectID> ();
            _EnumTempValues = new Dictionary<string, string> ();
            foreach (ObjectID objId in dict.Objects) {
                TextFile iniText = ((IObjectAccess) this.m_Repository).TryGet<TextFile> (objId);
                if (iniText != null) {
                    string name = iniText.Name;
                    Log.Info ("---- " + name + " ----");
                    IniDataParser iniParser = new IniDataParser ();
                    string aLine;
                    StringBuilder sb = new StringBuilder ();
                    // Lines whose first character is '!', ';' or '#' are dropped before the INI
                    // parser sees the text, and the remaining lines are rejoined with CRLF.
                    using (var readStream = new StreamReader (new MemoryStream (iniText.Data.Data), Encoding.GetEncoding (1250))) {
                        while (null != (aLine = readStream.ReadLine ())) {
                            if (string.IsNullOrEmpty (aLine))
                                continue;
                            if (aLine[0] == '!')
                                continue; // some INI parser accept only trailing comments 
                            if (aLine[0] == ';')
                                continue;
                            if (aLine[0] == '#')
                                continue;
                            sb.Append (aLine).Append ('\r').Append ('\n');
                        }
                    }

                    IniData ini = null;
                    try {
                        ini = iniParser.Parse (sb.ToString ());
                    } catch (Exception x) {
                        Log.Error (string.Format ("in parser parsing {0}\n{1}", name, x));
                        continue;
                    }

                    // COMPLEX lines have the form CLASSNAME=classGuid or
                    // CLASSNAME=classGuid:#path, with the key upper-cased. Every class listed here
                    // gets its own table built from the FIELDS section of the same file. If the
                    // file has no FIELDS section, the class instead contributes enum values from
                    // its VALUES section.
                    string sectionName = "COMPLEX";
                    KeyDataCollection complexSection = ini[sectionName];
                    if (0 < complexSection.Count) {
                        // _showfieldinfo is true only for the first class of a file, because it is
                        // reset after each class; ignored fields are therefore logged once per
                        // file.
                        _showfieldinfo = true;
                        foreach (KeyData keydata in complexSection) {
                            string className = keydata.KeyName.ToUpper ();
                            if (className.StartsWith ("#") || className.StartsWith ("!") || className.StartsWith (";")) // skip commentlines
                                continue;
                            string[] stringParts = keydata.Value.Split (new char[] { ':' });
                            string ClassIDstring = stringParts[0];
                            Guid clGuid;
                            // An unparsable class GUID stops reading the rest of this file's
                            // COMPLEX section, not just this line.
                            if (!Guid.TryParse (ClassIDstring, out clGuid)) {
                                Log.Error ("Wrong ClassID string: " + ClassIDstring);
                                break;
                            }

                            ObjectID classID = new ObjectID (clGuid);
                            // A null class GUID registers the name with a null entry.
                            // ImportClassReference later turns that into class index -999, so
                            // objects of that class are skipped without an error.
                            if (classID.IsNull ()) {
                                if (_ClassEntryTable.ContainsKey (className)) {
                                    Log.Warn ("ClassID bereits in Tabelle " + name + ":" + className);
                                } else {
                                    _ClassEntryTable.Add (className, null);
                                    Log.Info ("Ignore class " + className + " in file " + name);
                                }
                                continue;
                            }

                            IObjectProperty o = this.m_Repository.TryGetObject (classID);
                            if (o == null) {
                                Log.Warn ("Invalid ClassID " + ClassIDstring + " for class " + className + " in file " + name);
                                continue;
                            }

                            // The optional second part '#path' names a dictionary below the root
                            // that holds existing objects of this class.
                            if (1 < stringParts.Length && stringParts[1].StartsWith ("#")) {
                                Object PredefinedObject = root._Locate (stringParts[1].Trim (new char[] { '#' }), _BackSlash, false);
                                if (PredefinedObject != null) {
                                    if (_PredefinedObjects == null) {
                                        _PredefinedObjects = new Dictionary<ObjectID, ObjectID> ();
                                    }

                                    _PredefinedObjects.Add (classID, PredefinedObject.ObjectID);
                                }
                            }

                            // The first definition of a class name wins; later files or lines with
                            // the same name are only logged.
                            if (_ClassEntryTable.ContainsKey (className)) {
                                Log.Warn ("ClassID bereits in Tabelle " + name + ":" + className);
                                continue;
                            }

                            if (ini.Sections.ContainsSection ("FIELDS")) {
                                Dictionary<string, _FieldDefinition> table = new Dictionary<string, _FieldDefinition> ();
                                // OBJECT_NAME is always mapped to the object's Name field.
                                // Duplicate keys are skipped below, so a FIELDS line cannot
                                // override it.
                                table.Add ("OBJECT_NAME", new _FieldDefinition (Object._fieldID_Name));
                                foreach (KeyData fielddata in ini["FIELDS"]) {
                                    string fieldName = fielddata.KeyName;
                                    string trimfldname = fieldName.Trim ();
                                    if (string.IsNullOrEmpty (trimfldname))
                                        continue; // skip empty Fieldname
                                    if (trimfldname.StartsWith ("#")) // skip comment lines
                                        continue;
                                    if (trimfldname.StartsWith ("!")) // skip comment lines
                                        continue;
                                    if (trimfldname.StartsWith (";")) // skip comment lines
                                        continue;
                                    // Field names are compared upper-cased, and the first
                                    // definition of a name in the section is kept.
                                    if (table.ContainsKey (trimfldname.ToUpper ()))
                                        continue; // key allready defined
                                    // A value has the form 'fieldGuid', 'fieldGuid:@itemfile' or
                                    // 'fieldGuid:subClassGuid:subFieldGuid'. Any other part count,
                                    // or a two-part value without '@', gives a plain field.
                                    string[] stringpart = fielddata.Value.Split (new char[] { ':' });
                                    if (stringpart.Length < 1)
                                        continue;
                                    string FieldIDString = (stringpart[0]);
                                    Guid guid;
                                    if (Guid.TryParse (FieldIDString, out guid)) {
                                        _FieldDefinition fieldDefinition = new _FieldDefinition (guid);
                                        // A Guid.Empty field is still stored, so
                                        // ImportFieldDefinition finds it and treats it as a dummy
                                        // field whose value goes to TempValues.
                                        if (guid.Equals (Guid.Empty)) {
                                            if (_showfieldinfo)
                                                Log.Info ("Ignore field " + trimfldname);
                                        } else {
                                            switch (stringpart.Length) {
                                                case 2: {
                                                        if (stringpart[1].StartsWith ("@")) {
                                                            string itemTable = stringpart[1].TrimStart (new char[] { '@' });
                                                            // _importFilePath is the directory of the import
                                                            // file given to the constructor, so item tables are
                                                            // resolved relative to the OA file.
                                                            string itemTablePath = System.IO.Path.Combine (_importFilePath, itemTable);
                                                            fieldDefinition.ItemTable = new _ItemTable (itemTablePath);
                                                            fieldDefinition.Extended = true;
                                                        }

                                                        break;
                                                    }
                                                case 3: {
                                                        Guid subClassGuid, subFieldGuid;
                                                        if (Guid.TryParse (stringpart[1], out subClassGuid) && Guid.TryParse (stringpart[2], out subFieldGuid)) {
                                                            fieldDefinition.SubClassID = new ObjectID (subClassGuid);
                                                            fieldDefinition.SubFieldID = subFieldGuid;
                                                            fieldDefinition.Extended = true;
                                                        } else {
                                                            Log.Warn ("Invalid FieldID-parts " + FieldIDString + ":" + stringpart[1] + ":" + stringpart[2] + " for field" + trimfldname + " in file " + name);
                                                        }

                                                        break;
                                                    }
                                            }
                                        }

                                        table.Add (trimfldname.ToUpper (), fieldDefinition);
                                    } else {
                                        Log.Warn ("Invalid FieldID " + FieldIDString + " for field" + trimfldname + " in file " + name);
                                        continue;
                                    }
                                }

                                // The counter is increased first, so the first class gets index 1.
                                // ImportObjectDefinition relies on a positive index to mean a
                                // usable class.
                                ClassCounter++;
                                _ClassFieldsTable entry = new _ClassFieldsTable (ClassCounter, classID, table);
                                _ClassEntryTable.Add (className, entry);
                                _ClassIndexTable.Add (ClassCounter, entry);
                                _ReverseClassIndexTable.Add (classID, ClassCounter);
                            } else if (ini.Sections.ContainsSection ("VALUES")) {
                                KeyDataCollection values = ini["VALUES"];
                                if (0 < values.Count) {
                                    foreach (KeyData keyValue in values) {
                                        string fieldName = keyValue.KeyName;
                                        string trimfldname = fieldName.Trim ();
                                        if (string.IsNullOrEmpty (trimfldname))
                                            continue; // skip empty Fieldname
                                        if (trimfldname.StartsWith ("#")) // skip comment lines
                                            continue;
                                        if (trimfldname.StartsWith ("!")) // skip comment lines
                                            continue;
                                        if (trimfldname.StartsWith (";")) // skip comment lines
                                            continue;
                                        string FieldKeyString = o.ObjectValue.Name + _BackSlash + trimfldname.ToUpper ();
                                        if (_EnumTable.ContainsKey (FieldKeyString))
                                            continue;
                                        string stringpart = values[keyValue.KeyName];
                                        string[] parts = stringpart.Split (new char[] { ':' });
                                        if (parts != null && 1 < parts.Length) {
                                            stringpart = parts[0];
                                            // Only a second part starting with '$' is kept,
                                            // without the '$', as the 'key=value' temp text for
                                            // this enum value.
                                            if (parts[1].StartsWith ("$")) {
                                                string tempvaluekey = parts[1].TrimStart (new char[] { '$' });
                                                if (!_EnumTempValues.ContainsKey (FieldKeyString)) {
                                                    _EnumTempValues.Add (FieldKeyString, tempvaluekey);
                                                    Log.Info ("Enum temp Value: " + FieldKeyString + " ==> " + tempvaluekey);
                                                } else {
                                                    Log.Warn ("Key " + FieldKeyString + " already in EnumTempValues");
                                                }
                                            }
                                        }

                                        ObjectID FieldID = new ObjectID (stringpart);
                                        if (FieldID.IsValid ()) {
                                            _EnumTable.Add (FieldKeyString, FieldID);
                                        }
                                    }
                                }
                            }

                            _showfieldinfo = false;
                        }
                    }
                }
            }

            // An optional text object named OACpathTable in the same dictionary supplies a
            // [PATHTABLE] section, read as ASCII. Values written 'ID:<guid>' go to _PathIDTable as
            // dictionary IDs. Other values are repository or file paths, kept in _PathTable for
            // _TranslatePath2ID and _TranslatePath.
            string PathSection = "OACpathTable";
            TextObject PathObject = dict._Locate (PathSection, false) as TextObject;
            if (PathObject != null) {
                StringBuilder sb = new StringBuilder ();
                string aLine;
                using (TextReader reader = new StreamReader (new MemoryStream (Encoding.ASCII.GetBytes (PathObject.MultilineText)))) {
                    while (null != (aLine = reader.ReadLine ())) {
                        if (string.IsNullOrEmpty (aLine))
                            continue;
                        if (aLine[0] == '!')
                            continue; // some INI parser accept only trailing comments 
                        if (aLine[0] == ';')
                            continue;
                        if (aLine[0] == '#')
                            continue;
                        sb.Append (aLine).Append ('\r').Append ('\n');
                    }
                }

                _PathIDTable = new Dictionary<string, ObjectID> ();
                _PathTable = new Dictionary<string, string> ();
                try {
                    IniDataParser iniParser = new IniDataParser ();
                    IniData ini = iniParser.Parse (sb.ToString ());
                    KeyDataCollection pathsection = ini["PATHTABLE"];
                    if (0 < pathsection.Count) {
                        foreach (KeyData keydata in pathsection) {
                            if (keydata.Value.StartsWith ("ID:")) {
                                _PathIDTable.Add (keydata.KeyName, new ObjectID (keydata.Value.Substring (3)));
                            } else {
                                _PathTable.Add (keydata.KeyName, keydata.Value);
                            }
                        }
                    }
                } catch (Exception x) {
                    Log.Error (string.Format ("in parser parsing {0}\n{1}", PathSection, x));
                }
            }

            _ImportTable = new Dictionary<string, _ImportListEntry> ();
            _ObjectTable = new Dictionary<ObjectID, _ImportListEntry> ();

            // Characters that form a token on their own. _GetSymbol turns any other character that
            // cannot start an identifier and has no case of its own into IllegalSy.
            _Operators = new CommandTable<char, ImportSymbol> ();
            _Operators.Add ('&', ImportSymbol.StringNewline);
            _Operators.Add ('(', ImportSymbol.LeftParent);
            _Operators.Add (')', ImportSymbol.RightParent);
            _Operators.Add ('+', ImportSymbol.StringConcat);
            _Operators.Add (',', ImportSymbol.Comma);
            _Operators.Add (':', ImportSymbol.Colon);
            _Operators.Add (';', ImportSymbol.SemiColon);
            _Operators.Add ('{', ImportSymbol.LeftBrace);
            _Operators.Add ('}', ImportSymbol.RightBrace);

            _ErrorMessage = new CommandTable<MessageCode, string> ();
            _ErrorMessage.Add (MessageCode.OA_ERDBLCNST, "Error reading double constant");
            _ErrorMessage.Add (MessageCode.OA_ERHEXCNST, "Error reading hex constant");
            _ErrorMessage.Add (MessageCode.OA_ERREALCNST, "Error reading float constant");
            _ErrorMessage.Add (MessageCode.OA_ERULNGCNST, "Error reading ulong constant");
            _ErrorMessage.Add (MessageCode.OA_QUOBEFEOL, "Error quotes before endofline");
            _ErrorMessage.Add (MessageCode.OA_SYNINT, "Error syntax int constant");
            _ErrorMessage.Add (MessageCode.OA_SYNIVSYM, "Error syntax invalid symbol");
            _ErrorMessage.Add (MessageCode.OA_SYNCOLON, "Error syntax colon");
            _ErrorMessage.Add (MessageCode.OA_SYNIDENT, "Error syntax ident");
            _ErrorMessage.Add (MessageCode.OA_SYNLPAREN, "Error syntax left parent");
            _ErrorMessage.Add (MessageCode.OA_SYNRPAREN, "Error syntax right parent");
            _ErrorMessage.Add (MessageCode.OA_OPNDASSCOM, "Warning opened asscom");

            // Keyword spellings are upper-case. The scanner already upper-cases identifiers, so
            // keywords are case-insensitive in the file. 'EXPORTED' maps to MainSy and 'FIND' to
            // FindObjectSy.
            _KeySymbols = new CommandTable<string, ImportSymbol> ();
            _KeySymbols.Add ("OBJECT", ImportSymbol.ObjectSy);
            _KeySymbols.Add ("CLASS", ImportSymbol.ClassSy);
            _KeySymbols.Add ("TYPE", ImportSymbol.TypeSy);
            _KeySymbols.Add ("DICTIONARY", ImportSymbol.DictionarySy);
            _KeySymbols.Add ("EXPORTED", ImportSymbol.MainSy);
            _KeySymbols.Add ("FIND", ImportSymbol.FindObjectSy);

            _ObjectSymbols = new HashSet<ImportSymbol> ();
            _ObjectSymbols.Add (ImportSymbol.ObjectSy);
            _ObjectSymbols.Add (ImportSymbol.DictionarySy);
            _ObjectSymbols.Add (ImportSymbol.ClassSy);
            _ObjectSymbols.Add (ImportSymbol.TypeSy);
            // _MainSymbols adds MainSy and EofSy to the object keywords. It serves as the recovery
            // set at top level, so skipping there always stops at end of input.
            _MainSymbols = _CloneSymbolSet (_ObjectSymbols, ImportSymbol.MainSy, ImportSymbol.EofSy);

            _KeySyms_sensitive = true;

            Log.Info ("<<<<< Stop Import JALVINIX translation <<<<<");
            return true;
        }

        /// <summary>
        /// Returns a new set holding baseSet plus the extra symbols; baseSet is not changed, and a
        /// null baseSet gives just the extras. Callers use it to widen a followers set for one
        /// nested construct.
        /// </summary>
        public static HashSet<ImportSymbol> _CloneSymbolSet (HashSet<ImportSymbol> baseSet, params ImportSymbol[] addlist) {
            HashSet<ImportSymbol> hset = new HashSet<ImportSymbol> ();
            if (baseSet != null) {
                foreach (ImportSymbol sym in baseSet) {
                    hset.Add (sym);
                }
            }

            for (int i = 0; i < addlist.Length; i++) {
                hset.Add (addlist[i]);
            }

            return hset;
        }

        /// <summary>
        /// Loads the next line and resets the position. At end of input it sets _endOfInput and
        /// leaves _lineBuffer null. _lineCount is increased even then, so positions logged after
        /// the last line are one past it.
        /// </summary>
        private bool _NextLine () {
            if (reader == null)
                return false;

            _linePosition = 0;
            _lineBuffer = reader.ReadLine ();
            _lineCount++;
            _endOfLine = false;
            if (_lineBuffer != null) {
                return true;
            }

            _endOfInput = true;
            return false;
        }

        /// <summary>
        /// Delivers the line's characters one by one, then one space with _endOfLine set so that
        /// tokens end at line breaks, then moves to the next line. For 'ab' the calls give 'a',
        /// 'b', a space marking the end of the line, and then the first character of the next line.
        /// At end of input _ch keeps its last value and only _endOfInput changes.
        /// </summary>
        private void _NextCh () {
            if (_linePosition < _lineBuffer.Length) {
                _ch = _lineBuffer[_linePosition];
                if (_ch < 'a' || 'z' < _ch) {
                    _chU = _ch;
                } else {
                    _chU = Char.ToUpper (_ch);
                }

                _linePosition++;
            } else if (_linePosition == _lineBuffer.Length) {
                _ch = ' ';
                _chU = _ch;
                _linePosition++;
                _endOfLine = true;
            } else {
                if (_NextLine ()) {
                    _NextCh ();
                }
            }
        }

        /// <summary>
        /// Reads one token into _symbol and the matching value field (_ID, _Sval, _Ival, _Uval,
        /// _Rval, _Dval or _DateTime). Comments set NoneSy, and the outer loop then reads on. The
        /// 'continue' statements in the number branch jump to that loop test, which ends the loop
        /// because _symbol is not NoneSy there.
        /// </summary>
        private void _GetSymbol () {
            do {
                // Character 0 counts as white space because _ch is still 0 before the first
                // character is read; this lets the first call move onto the real input.
                while (!_endOfInput && (Char.IsWhiteSpace (_ch) || _ch == 0)) {
                    _NextCh ();
                }

                if (_endOfInput) {
                    _symbol = ImportSymbol.EofSy;
                    return;
                }

                switch (_chU) {
                    // A sign or digit starts a number, and its digits are collected as Uconst. A
                    // '.' followed by digits makes it an Rconst, an 'E' exponent an Rconst and a
                    // 'D' exponent a Dconst. A single leading character followed by 'X' makes it a
                    // hex Xconst.
                    case '+':
                    case '-':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        _symbol = ImportSymbol.Uconst;
                        _sb.Clear ();
                        do {
                            _sb.Append (_ch);
                            _NextCh ();
                        } while (0 <= _Digits.IndexOf (_ch));

                        // '3.5' gives Rconst with the text 3.5. A '3.' not followed by a digit is
                        // logged as a float error and still typed Rconst.
                        if (_chU == '.') {
                            // Real
                            _NextCh ();
                            _symbol = ImportSymbol.Rconst;
                            if (Char.IsDigit (_ch)) {
                                _sb.Append ('.');
                                do {
                                    _sb.Append (_ch);
                                    _NextCh ();
                                } while (0 <= _Digits.IndexOf (_ch));
                            } else {
                                _Error (MessageCode.OA_ERREALCNST);
                            }
                        }

                        // '2E3' gives Rconst, parsed as 2000. The exponent letter is stored
                        // upper-cased and may carry its own sign.
                        if (_chU == 'D' || _chU == 'E') {
                            /* Double */
                            if (_chU == 'E') {
                                _symbol = ImportSymbol.Rconst;
                            } else {
                                _symbol = ImportSymbol.Dconst;
                            }

                            _sb.Append (_chU);
                            _NextCh ();
                            if (_chU == '-' || _chU == '+') {
                                _sb.Append (_chU);
                                _NextCh ();
                            }

                            if (0 <= _Digits.IndexOf (_ch)) {
                                do {
                                    _sb.Append (_ch);
                                    _NextCh ();
                                } while (0 <= _Digits.IndexOf (_ch));
                            } else {
                                _Error (MessageCode.OA_ERREALCNST);
                            }
                        } else if (_sb.Length == 1 && _chU == 'X') {
                            // Hex Code z.B. 0x24
                            _NextCh (); // skip 'x'
                            // For '0x1F' the buffer holds '0' when the 'x' is seen. It is cleared
                            // and refilled with '1F', which the parse below turns into 31.
                            _symbol = ImportSymbol.Xconst;
                            _sb.Clear ();
                            if (IsXDigit (_chU)) {
                                do {
                                    _sb.Append (_ch);
                                    _NextCh ();
                                } while (IsXDigit (_chU));
                            } else {
                                _Error (MessageCode.OA_ERREALCNST);
                            }
                        }

                        // Converts the collected text according to the final symbol kind. Only
                        // Uconst is converted by hand; the others go through invariant-culture
                        // TryParse.
                        _Sval = _sb.ToString ();
                        if (!string.IsNullOrEmpty (_Sval)) {
                            if (_symbol == ImportSymbol.Uconst) {
                                _Uval = 0;
                                int pos = 0;
                                int sign = 1;

                                // '-42' sets sign to -1 and accumulates 42. That fits in 32 bits,
                                // so the symbol becomes Iconst with _Ival -42.
                                if (_Sval[pos] == '-' || _Sval[pos] == '+') {
                                    if (_Sval[pos] == '-') {
                                        sign = -1;
                                    }

                                    pos++;
                                }

                                while (pos < _Sval.Length) {
                                    _Uval = _Uval * 10 + _Sval[pos] - (ulong) '0';
                                    pos++;
                                }

                                // A value above 0xFFFFFFFF stays Uconst with _Uval set and _Ival 0
                                // when it has no sign or a plus sign. With a minus sign it is
                                // logged as an integer syntax error and also stays Uconst.
                                if (0xffffffff < _Uval) {
                                    _Ival = 0;
                                    if (0 <= sign)
                                        continue;

                                    _Error (MessageCode.OA_SYNINT);
                                } else {
                                    _symbol = ImportSymbol.Iconst;
                                    _Ival = (int) _Uval * sign;
                                }
                            } else if (_symbol == ImportSymbol.Xconst) {
                                // A hex value that does not fit in 32 bits fails TryParse and ends
                                // the token without touching _DateTime or _QuadCount.
                                if (0 < _Sval.Length) {
                                    uint t;
                                    if (!uint.TryParse (_Sval, NumberStyles.HexNumber, null, out t))
                                        continue;
                                    // Every Xconst that parses advances this alternation, not just
                                    // date pairs. After an odd number of earlier hex constants,
                                    // the first word of the next date lands in I0.
                                    if (_QuadCount == 0) {
                                        _DateTime.I1 = t;
                                        _QuadCount++;
                                    } else {
                                        _DateTime.I0 = t;
                                        _QuadCount = 0;
                                    }
                                } else {
                                    _Error (MessageCode.OA_ERHEXCNST);
                                }
                            } else if (_symbol == ImportSymbol.Rconst) {
                                if (!float.TryParse (_Sval, NumberStyles.Float, CultureInfo.InvariantCulture, out _Rval)) {
                                    _Error (MessageCode.OA_ERREALCNST);
                                }
                            } else {
                                if (!double.TryParse (_Sval, NumberStyles.Float, CultureInfo.InvariantCulture, out _Dval)) {
                                    _Error (MessageCode.OA_ERDBLCNST);
                                }
                            }

                        } else {
                            Log.Info ("!! Empty constant !!");
                        }

                        break;

                    // Single-quoted string: a doubled quote inside stands for one quote, so
                    // 'it''s' gives it's. A string not closed on its line ends at the line end
                    // without an error, and the extra end-of-line space is not added to it.
                    case '\'':
                        _sb.Clear ();
                        bool endofString = false;
                        _NextCh ();
                        while (!endofString && !_endOfLine && !_endOfInput) {
                            if (_ch != '\'') {
                                _sb.Append (_ch);
                                _NextCh ();
                            } else {
                                // After a quote, end of line or end of input closes the string. A
                                // second quote is kept as a literal quote. Anything else closes
                                // the string and stays as the next character to scan.
                                _NextCh ();
                                if (_endOfLine || _endOfInput) {
                                    endofString = true;
                                } else if (_ch == '\'') {
                                    _sb.Append (_ch);
                                    _NextCh ();
                                } else {
                                    endofString = true;
                                }
                            }
                        }

                        _Sval = _sb.ToString ();
                        _symbol = ImportSymbol.Sconst;
                        break;

                    // Double-quoted text becomes a Reference symbol, and a missing closing quote
                    // before the line end is logged. Adjacent quoted parts are joined with one
                    // quote between them, so "a""b" gives a"b.
                    case '"':
                        _symbol = ImportSymbol.Reference;
                        _sb.Clear ();
                        _NextCh ();
                        while (_ch != '"' && !_endOfLine && !_endOfInput) {
                            _sb.Append (_ch);
                            _NextCh ();
                        }

                        if (_ch == '"') {
                            _NextCh ();
                        } else {
                            _Error (MessageCode.OA_QUOBEFEOL);
                        }

                        while (_ch == '"') {
                            _sb.Append (_ch);
                            _NextCh ();
                            while (_ch != '"' && !_endOfLine && !_endOfInput) {
                                _sb.Append (_ch);
                                _NextCh ();
                            }

                            if (_ch == '"') {
                                _NextCh ();
                            } else {
                                _Error (MessageCode.OA_QUOBEFEOL);
                            }
                        }

                        _Sval = _sb.ToString ();
                        break;

                    // '{}' written without a space is the forward declaration token. Any other '{'
                    // is LeftBrace, and the character after it is already current.
                    case '{':
                        _NextCh ();
                        if (_ch == '}') {
                            _symbol = ImportSymbol.ForwardSy;
                            _NextCh ();
                        } else {
                            _symbol = ImportSymbol.LeftBrace;
                        }

                        break;

                    // ';' and '!' start a comment that runs to the end of the line. NoneSy makes
                    // the outer loop read the next real token.
                    case ';':
                    case '!':
                        do {
                            _NextCh ();
                        } while (!_endOfLine);

                        _symbol = ImportSymbol.NoneSy;
                        break;

                    // A comma right after a Comma token yields Empty without consuming the second
                    // comma, so the next call returns that comma as Comma. ',,' therefore scans as
                    // Comma, Empty, Comma, marking the omitted value.
                    case ',':
                        if (_symbol == ImportSymbol.Comma) {
                            // komma directly followed by another
                            _symbol = ImportSymbol.Empty;
                        } else {
                            if (!_Operators.TryGetValue (_ch, out _symbol)) {
                                _symbol = ImportSymbol.IllegalSy;
                            }

                            _NextCh ();
                        }

                        break;

                    default:
                        // The identifier is stored upper-cased in _ID; the keyword lookup happens
                        // later, in _NextSymbol.
                        if (0 <= _IdentStart.IndexOf (_chU)) {
                            _symbol = ImportSymbol.Ident;
                            _sb.Clear ();
                            do {
                                _sb.Append (_chU);
                                _NextCh ();
                            } while (0 <= _nextOfID.IndexOf (_chU));

                            _ID = _sb.ToString ();
                        } else {
                            // Any other character is looked up in _Operators and reported as
                            // IllegalSy if absent. It is consumed either way, so scanning always
                            // advances.
                            if (!_Operators.TryGetValue (_ch, out _symbol)) {
                                _symbol = ImportSymbol.IllegalSy;
                            }

                            _NextCh ();
                        }

                        break;
                }
            } while (_symbol == ImportSymbol.NoneSy);
        }

        /// <summary>
        /// Logs the current token when DumpNextSymbol is on. The logged position is where the
        /// scanner stands after the token, not where the token began.
        /// </summary>
        private void _DumpSymbol () {
            var sb = new StringBuilder ();
            sb.Append (string.Format ("Pos:{0}/{1} next symbol:", _lineCount, _linePosition));
            switch (_symbol) {
                case ImportSymbol.NoneSy:
                    sb.Append ("noneSy");
                    break;

                case ImportSymbol.IllegalSy:
                    sb.Append ("illegal Sy");
                    break;

                case ImportSymbol.EofSy:
                    sb.Append ("Eof Sy");
                    break;

                case ImportSymbol.Empty:
                    sb.Append ("Empty");
                    break;

                case ImportSymbol.Ident:
                    sb.Append ("Ident=" + _ID);
                    break;

                case ImportSymbol.Iconst:
                    sb.Append (string.Format ("Iconst:{0}", _Ival));
                    break;

                case ImportSymbol.Uconst:
                    sb.Append (string.Format ("Uconst={0}", _Uval));
                    break;

                case ImportSymbol.Xconst: /* only if symbol==hexconst */
                    sb.Append (string.Format ("Xconst={0}", _DateTime));
                    break;

                case ImportSymbol.Rconst: /* only if symbol==realconst */
                    sb.Append (string.Format ("Rconst={0}", _Rval));
                    break;

                case ImportSymbol.Dconst: /* only if symbol==dblconst */
                    sb.Append (string.Format ("Dconst={0}", _Dval));
                    break;

                case ImportSymbol.Sconst: /* S for ascii and s for wide, appropiate if text==string */
                    sb.Append ("Sconst=" + _Sval);
                    break;

                case ImportSymbol.Reference:
                    sb.Append ("Reference=" + _Sval);
                    break;

                case ImportSymbol.LeftBrace:
                    sb.Append ("LeftBrace");
                    break;

                case ImportSymbol.RightBrace:
                    sb.Append ("RightBrace");
                    break;

                case ImportSymbol.LeftParent:
                    sb.Append ("LeftParent");
                    break;

                case ImportSymbol.RightParent:
                    sb.Append ("RightParent");
                    break;

                case ImportSymbol.Comma:
                    sb.Append ("Comma");
                    break;

                case ImportSymbol.Colon:
                    sb.Append ("Colon");
                    break;

                case ImportSymbol.SemiColon:
                    sb.Append ("SemiColon");
                    break;

                case ImportSymbol.StringConcat:
                    sb.Append ("StringConcat");
                    break;

                case ImportSymbol.StringNewline:
                    sb.Append ("StringNewLine");
                    break;

                case ImportSymbol.ObjectSy:
                    sb.Append ("ObjectSy");
                    break;

                case ImportSymbol.DictionarySy:
                    sb.Append ("DictionarySy");
                    break;

                case ImportSymbol.ClassSy:
                    sb.Append ("ClassSy");
                    break;

                case ImportSymbol.TypeSy:
                    sb.Append ("TypeSy");
                    break;

                case ImportSymbol.ForwardSy:
                    sb.Append ("ForwardSy");
                    break;

                case ImportSymbol.FindObjectSy:
                    sb.Append ("FindObjectSy");
                    break;

                case ImportSymbol.MainSy:
                    sb.Append ("MainSy");
                    break;

                default:
                    throw new ArgumentOutOfRangeException ();
            }

            Log.Info (sb.ToString () ?? "");
        }

        public void SetDumpNextSymbol (bool dodump) {
            dumpNextSymbol = dodump;
        }

        /// <summary>
        /// The usual way to advance: scans one token, optionally logs it, and maps identifiers to
        /// keywords while _KeySyms_sensitive is set. When the name is not a keyword, TryGetValue
        /// writes its default into _symbol, which is why the symbol is set back to Ident.
        /// </summary>
        private void _NextSymbol () {
            _GetSymbol ();
            if (dumpNextSymbol)
                _DumpSymbol ();
            if (_symbol == ImportSymbol.Ident) {
                if (!_KeySyms_sensitive || !_KeySymbols.TryGetValue (_ID, out _symbol)) {
                    _symbol = ImportSymbol.Ident;
                }
            }
        }

        /// <summary>
        /// Skips a brace-delimited body whose '{' is already consumed, counting nested braces from
        /// 1. It stops with the matching RightBrace as the current symbol, or at end of input.
        /// </summary>
        private void _SkipToRbrace () {
            int count = 1;
            while (0 < count && _symbol != ImportSymbol.EofSy) {
                _NextSymbol ();
                if (_symbol == ImportSymbol.LeftBrace) {
                    count++;
                } else if (_symbol == ImportSymbol.RightBrace) {
                    count--;
                }
            }
        }

        /// <summary>
        /// Reads past the current symbol first, then counts parentheses from 1. It stops on the
        /// symbol after the matching RightParent, or at end of input.
        /// </summary>
        private void _SkipToRparent () {
            _NextSymbol ();
            int count = 1;
            while (0 < count && _symbol != ImportSymbol.EofSy) {
                if (_symbol == ImportSymbol.LeftParent) {
                    count++;
                } else if (_symbol == ImportSymbol.RightParent) {
                    count--;
                }

                _NextSymbol ();
            }
        }

        /// <summary>
        /// Reads tokens until one is in followers. It stops at end of input only if followers
        /// contains EofSy, as _MainSymbols and the sets cloned from it do.
        /// </summary>
        private void _SkipSymbols (HashSet<ImportSymbol> followers) {
            while (!followers.Contains (_symbol)) {
                _NextSymbol ();
            }
        }

        /// <summary>
        /// Checks that the parser stands on an expected follower. If not, it logs an invalid-symbol
        /// error and resynchronises by skipping to one.
        /// </summary>
        private void _Accept (HashSet<ImportSymbol> followers) {
            if (!followers.Contains (_symbol)) {
                this._Error (MessageCode.OA_SYNIVSYM);
                this._SkipSymbols (followers);
            }
        }

        /// <summary>
        /// The _Import* methods share one protocol. On entry the current symbol is the value; the
        /// out parameter gets the parsed value or a default; the return value tells whether a value
        /// was recognised; and the cursor moves past the value. Here only the identifiers TRUE and
        /// FALSE count, and anything else returns false with boolValue false.
        /// </summary>
        public bool _ImportBoolean (HashSet<ImportSymbol> followers, out bool boolValue) {
            boolValue = false;
            bool result = false;
            if (_symbol == ImportSymbol.Ident) {
                if (_ID == "TRUE") {
                    boolValue = true;
                    result = true;
                }

                if (_ID == "FALSE") {
                    boolValue = false;
                    result = true;
                }
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// A colour is given as the name of an object imported earlier in this file, or as a path
        /// string. The colour object's Hue, Saturation and Lightness float properties, each scaled
        /// from 0..240 to 0..1, are converted to an opaque Color. When no colour object is found,
        /// Magenta is returned with false.
        /// </summary>
        public bool _ImportColor (HashSet<ImportSymbol> followers, out Color colorValue) {
            colorValue = Color.Magenta;
            ObjectID ColorID = ObjectID.Null;
            bool result = false;
            if (_symbol == ImportSymbol.Ident) {
                if (_ImportTable.ContainsKey (_ID) && _ImportTable[_ID] != null) {
                    ColorID = _ImportTable[_ID].ObjectID;
                }
            } else if (_symbol == ImportSymbol.Sconst) {
                ColorID = _TranslatePath2ID (_Sval);
            }

            if (ColorID.IsValid ()) {
                IObjectProperty prop = this.m_Repository.TryGetObject (ColorID);
                if (prop != null) {
                    float hue = _DecodeHLSvalue (prop, "Hue");
                    float sat = _DecodeHLSvalue (prop, "Saturation");
                    float lum = _DecodeHLSvalue (prop, "Lightness");
                    colorValue = FromHls (255, hue, lum, sat);
                    result = true;
                }
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// A missing or non-float property counts as 0. Values are clamped to 0..240 before
        /// scaling, so 120 gives 0.5 and 300 gives 1.
        /// </summary>
        private float _DecodeHLSvalue (IObjectProperty colorProp, string ident) {
            if (colorProp == null || string.IsNullOrEmpty (ident))
                return 0;
            float value = floatProp (colorProp.ObjectValue._Property[ident]);
            if (value < 0) {
                value = 0;
            }

            if (240 < value) {
                value = 240;
            }

            return value / 240;
        }

        private float floatProp (IPropertyBase prop) {
            if (prop == null)
                return 0;
            IValueProperty<float> fl = prop as IValueProperty<float>;
            if (fl != null)
                return fl.Value;

            return 0;
        }

        /// <summary>
        ///     Creates a .NET Framework Color from hue, luminosity and saturation in the range [0, 1].
        /// </summary>
        /// <param name="A">The alpha.</param>
        /// <param name="H">
        ///     Hue in the range [0, 1] ( raw degrees / 360 )
        ///     where 0 = red, 120 = green, 240 = blue
        /// </param>
        /// <param name="L">
        ///     Luminosity in the range [0, 1]
        ///     where 0 = black, 0.5 = mid, 1 = white
        /// </param>
        /// <param name="S">
        ///     Saturation in the range [0, 1]
        ///     where 0 = greyscale, 1 = fully saturated
        /// </param>
        /// <returns></returns>
        public static System.Drawing.Color FromHls (int A, float H, float L, float S) {
            int b, g, r;
            // S of 0 gives grey: each channel is L * 255 truncated, so L 0.5 gives 127.
            if (S == 0) {
                b = (int) (L * 255);
                g = (int) (L * 255);
                r = (int) (L * 255);
            } else {
                float v2;
                if (L < 0.5f) {
                    v2 = L * (1 + S);
                } else {
                    v2 = (L + S) - (S * L);
                }

                float v1 = 2 * L - v2;
                // With H 0, L 0.5 and S 1, v2 is 1.5 - 0.5 = 1 and v1 is 0. Red uses H + 1/3,
                // which falls in the 2*vH < 1 band and gives 255. Green uses 0 and gives 0. Blue
                // wraps -1/3 to 2/3 and gives 0, so the result is pure red.
                r = (int) (255 * Hue_2_RGB (v1, v2, H + (oneThird)));
                g = (int) (255 * Hue_2_RGB (v1, v2, H));
                b = (int) (255 * Hue_2_RGB (v1, v2, H - (oneThird)));
            }

            // A is reduced modulo 256, but r, g and b are not clamped, so inputs outside 0..1 can
            // make Color.FromArgb throw.
            return Color.FromArgb (A % 256, r, g, b);
        }

        /// <summary>
        /// The hue-to-channel step of the HSL conversion. vH is wrapped once into 0..1. The channel
        /// then rises over the first sixth, holds v2 until one half, falls until two thirds, and
        /// stays at v1 after that.
        /// </summary>
        private static float Hue_2_RGB (float v1, float v2, float vH) {
            if (vH < 0)
                vH += 1;
            if (vH > 1)
                vH -= 1;
            if (6 * vH < 1)
                return v1 + (v2 - v1) * 6 * vH;
            if (2 * vH < 1)
                return v2;
            if (3 * vH < 2)
                return v1 + (v2 - v1) * ((twoThirds) - vH) * 6;
            return v1;
        }

        private const float oneThird = 1.0f / 3;
        private const float twoThirds = 2.0f / 3;

        /// <summary>
        /// Drives a parenthesised, comma-separated list of sub-values, with the caller standing on
        /// the LeftParent. Each true means the cursor is at the start of one element, which the
        /// caller must parse before asking for the next. The final false means the ')' has been
        /// consumed, or its absence logged. Being an iterator, it reads nothing until enumeration
        /// starts, and abandoning the enumeration leaves the list unread.
        /// </summary>
        public IEnumerable<bool> _ImportComplex (HashSet<ImportSymbol> followers) {
            _NextSymbol ();
            yield return true;
            while (_symbol == ImportSymbol.Comma) {
                _NextSymbol ();
                yield return true;
            }

            if (_symbol == ImportSymbol.RightParent) {
                _NextSymbol ();
            } else {
                _Error (MessageCode.OA_SYNRPAREN);
            }

            yield return false;
        }

        /// <summary>
        /// Same element protocol as _ImportComplex, used for container values.
        /// </summary>
        public IEnumerable<bool> _ImportContainer (HashSet<ImportSymbol> followers) {
            // read left parenthesis 
            _NextSymbol ();
            yield return true;
            // parse for comma seperated fields after RightParenthesis and return
            while (_symbol == ImportSymbol.Comma) {
                _NextSymbol ();
                yield return true;
            }

            if (_symbol == ImportSymbol.RightParent) {
                _NextSymbol ();
            } else {
                _Error (MessageCode.OA_SYNRPAREN);
            }

            yield return false;
        }

        /// <summary>
        /// Reads a string naming the blob file and resolves a 'KEY:name' prefix through
        /// _TranslatePath. This implementation only logs the resolved path and returns true with
        /// BlobData.Empty. It is virtual, so a derived context can replace it.
        /// </summary>
        public virtual bool _ImportBlob (HashSet<ImportSymbol> followers, out BlobData blobValue) {
            blobValue = BlobData.Empty;
            string fileName;
            string bPath = null;
            if (_readString (followers, out fileName)) {
                bPath = _TranslatePath (fileName);
            }

            if (string.IsNullOrEmpty (bPath))
                return false;
            Log.Warn (string.Format ("This method is not able to read Blob from {0} -> {1} : file exists {2}", fileName, bPath, File.Exists (bPath)));
            return true;
        }

        /// <summary>
        /// Accepts two forms. The first is two hex constants holding the high and low words of an
        /// OLE Automation date (see OADateTime). The second is a string of up to three numbers
        /// separated by any non-digits, read as day, month and year. On failure dateTime stays
        /// DateTime.Now and false is returned.
        /// </summary>
        public bool _ImportDateTime (HashSet<ImportSymbol> followers, out DateTime dateTime) {
            dateTime = DateTime.Now;
            // The current Xconst has already filled I1, so the next token must be a second Xconst
            // that fills I0 before D is read.
            if (_symbol == ImportSymbol.Xconst) {
                _NextSymbol ();
                if (_symbol == ImportSymbol.Xconst) {
                    try {
                        dateTime = DateTime.FromOADate (_DateTime.D);
                        _NextSymbol ();
                        return true;
                    } catch (Exception x) {
                        Log.Warn (string.Format ("Convert DateTime from double xconst line {0} pos {1}", _lineCount, _linePosition));
                        Log.Warn (string.Format ("Message {0}", x));
                    }
                } else {
                    Log.Warn (string.Format ("Convert DateTime from double xconst, missing xconst line {0} pos {1}", _lineCount, _linePosition));
                }
            } else {
                string text;
                if (_readString (followers, out text)) {
                    if (!string.IsNullOrEmpty (text)) {
                        int sectionCount = 0;
                        int day = 0;
                        int month = 0;
                        int year = 0;
                        int accu = 0;
                        bool error = false;
                        // Each non-digit closes the current number: the first number becomes the
                        // day, the second the month, the third the year. A fourth separator is
                        // logged once, and later numbers are ignored. A two-digit year below 50
                        // gets 2000 added and one from 50 to 99 gets 1900 added, so 12 gives 2012
                        // and 75 gives 1975.
                        for (int i = 0; i < text.Length; i++) {
                            char chrDig = text[i];
                            if ('0' <= chrDig && chrDig <= '9') {
                                int dig = (byte) chrDig - (byte) '0';
                                accu = (accu * 10) + dig;
                            } else {
                                switch (sectionCount) {
                                    case 0:
                                        day = accu;
                                        break;
                                    case 1:
                                        month = accu;
                                        break;
                                    case 2:
                                        year = accu;
                                        if (year < 50) {
                                            year += 2000;
                                        } else if (year < 100) {
                                            year += 1900;
                                        }

                                        break;
                                    default:
                                        if (!error) {
                                            Log.Warn ("Reading Date " + text);
                                        }

                                        error = true;
                                        break;
                                }

                                sectionCount++;
                                accu = 0;
                            }
                        }

                        // With exactly two separators, the last number has no separator after it,
                        // so it is taken as the year here. With one separator or none the year
                        // stays 0, and the constructor below fails.
                        if (sectionCount == 2) {
                            year = accu;
                            if (year < 50) {
                                year += 2000;
                            } else if (year < 100) {
                                year += 1900;
                            }
                        }

                        try {
                            dateTime = new DateTime (year, month, day);
                            return true;
                        } catch (Exception) {
                            Log.Error (string.Format ("Convert DateTime {0} => {1}.{2}.{3}({4})", text, year, month, day, sectionCount));
                        }
                    }
                }
            }

            _NextSymbol ();

            return false;
        }

        /// <summary>
        /// Accepts an integer constant, or a float constant truncated toward zero, so 2.9 gives 2.
        /// A symbol already in followers counts as an omitted value and returns true with 0. The
        /// current symbol is consumed in every case.
        /// </summary>
        public bool _ImportInteger (HashSet<ImportSymbol> followers, out int intValue) {
            intValue = 0;
            bool result = false;

            switch (_symbol) {
                case ImportSymbol.Iconst:
                    intValue = (int) _Ival;
                    result = true;
                    break;

                case ImportSymbol.Rconst:
                    intValue = (int) _Rval;
                    result = true;
                    break;

                default:
                    result = followers.Contains (_symbol);
                    break;
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// Same as _ImportInteger but for Rconst and Dconst; a Dconst is narrowed to float.
        /// </summary>
        public bool _ImportFloat (HashSet<ImportSymbol> followers, out float floatValue) {
            floatValue = 0f;
            bool result = false;

            switch (_symbol) {
                case ImportSymbol.Rconst:
                    floatValue = _Rval;
                    result = true;
                    break;

                case ImportSymbol.Dconst:
                    floatValue = (float) _Dval;
                    result = true;
                    break;

                default:
                    result = followers.Contains (_symbol);
                    break;
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// Accepts an Rconst widened to double, or a Dconst. Integer constants are not accepted
        /// here unless they are followers.
        /// </summary>
        public bool _ImportDouble (HashSet<ImportSymbol> followers, out double doubleValue) {
            doubleValue = 0.0;
            bool result = false;

            switch (_symbol) {
                case ImportSymbol.Rconst:
                    doubleValue = _Rval;
                    result = true;
                    break;

                case ImportSymbol.Dconst:
                    doubleValue = _Dval;
                    result = true;
                    break;

                default:
                    result = followers.Contains (_symbol);
                    break;
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// Public entry for string fields; see _readString.
        /// </summary>
        public bool _ImportString (HashSet<ImportSymbol> followers, out string stringValue) {
            return _readString (followers, out stringValue);
        }

        /// <summary>
        /// Reads a string constant, optionally followed by continuation parts; each StringConcat or
        /// StringNewline symbol must be followed by another Sconst. A follower in place of the
        /// first string gives true with an empty value. A bad part logs an error, skips to
        /// followers and leaves the result false. The call ends with _Accept, so the cursor is left
        /// on a follower.
        /// </summary>
        protected bool _readString (HashSet<ImportSymbol> followers, out string stringValue) {
            stringValue = "";
            bool result = false;
            StringBuilder strbuf = new StringBuilder ();
            switch (_symbol) {
                case ImportSymbol.Sconst:
                    strbuf.Append (_Sval);
                    result = true;
                    break;

                default:
                    result = followers.Contains (_symbol);
                    break;
            }

            _NextSymbol ();
            while ((_symbol == ImportSymbol.StringConcat) || (_symbol == ImportSymbol.StringNewline)) {
                result = false;
                ImportSymbol previousSymbol = _symbol;
                _NextSymbol ();

                switch (_symbol) {
                    case ImportSymbol.Sconst:
                        switch (previousSymbol) {
                            case ImportSymbol.StringConcat:
                                strbuf.Append (_Sval);
                                break;
                            case ImportSymbol.StringNewline:
                                // StringNewline ('&') inserts LF then CR before the next part, so
                                // 'ab' & 'cd' gives ab, LF, CR, cd.
                                strbuf.Append ("\n\r");
                                strbuf.Append (_Sval);
                                break;
                        }

                        _NextSymbol ();
                        result = true;
                        break;

                    default:
                        _Error (MessageCode.OA_SYNIVSYM);
                        HashSet<ImportSymbol> skipset = _CloneSymbolSet (followers, ImportSymbol.StringConcat, ImportSymbol.StringNewline);
                        _SkipSymbols (skipset);
                        break;
                }
            }

            if (result) {
                stringValue = strbuf.ToString ();
            }

            _Accept (followers);

            return result;
        }

        /// <summary>
        /// Resolves a repository path written in the file to an object ID. A whole path listed in
        /// _PathIDTable is returned directly. Otherwise the text is split at its last backslash
        /// into an upper-cased prefix and a final name. The prefix is resolved through _PathIDTable
        /// or, via _PathTable, by locating the mapped path below the root; a dictionary found that
        /// way is cached. The final name is then looked up in that dictionary. Any failure gives
        /// ObjectID.Null.
        /// </summary>
        private ObjectID _TranslatePath2ID (string path) {
            if (string.IsNullOrEmpty (path)) {
                return ObjectID.Null;
            }

            if (_PathIDTable.ContainsKey (path)) {
                return _PathIDTable[path];
            }

            int i = _Sval.LastIndexOf (_BackSlash);
            string p = "";
            if (0 < i) {
                p = _Sval.Substring (0, i).ToUpper ();
                string dictname = _Sval.Substring (i + 1);
                ObjectID idValue = ObjectID.Null;
                if (_PathIDTable.ContainsKey (p)) {
                    idValue = _PathIDTable[p];
                } else {
                    if (_PathTable.ContainsKey (p)) {
                        // '%user%' in a table entry is replaced by _CurrentUserPath. The lookup
                        // tries backslash separators first and dot separators second.
                        string translate = _PathTable[p].Replace ("%user%", _CurrentUserPath);
                        Object obj = this.m_Repository._Root._Locate (translate, _BackSlash, false);
                        if (obj == null) {
                            obj = this.m_Repository._Root._Locate (translate, '.', false);
                        }

                        if (obj != null) {
                            if (obj is Dictionary) {
                                idValue = obj.ObjectID;
                                if (idValue.IsValid ()) {
                                    _PathIDTable.Add (p, idValue);
                                }
                            }
                        }
                    }
                }

                if (idValue.IsValid ()) {
                    IObjectProperty pathprop = this.m_Repository.TryGetObject (idValue);
                    if (pathprop != null) {
                        Dictionary dict = pathprop.ObjectValue as Dictionary;
                        if (dict != null) {
                            Object obj = dict._Locate (dictname, false);
                            if (obj != null) {
                                return obj.ObjectID;
                            }
                        }
                    }
                }
            }

            return ObjectID.Null;
        }

        /// <summary>
        /// Turns 'KEY:rest' into the _PathTable entry for the upper-cased KEY, followed by a
        /// directory separator and rest. An unknown KEY leaves just the separator in front of rest.
        /// Parts after a second ':' are dropped, and text without ':' is returned unchanged. With
        /// BMP mapped to base, 'bmp:a.bmp' gives base, a separator, then a.bmp.
        /// </summary>
        protected string _TranslatePath (string stringValue) {
            if (string.IsNullOrEmpty (stringValue)) {
                return null;
            }

            StringBuilder fullpath = new StringBuilder ();
            string[] part = stringValue.Split (new char[] { ':' });
            if (2 <= part.Length) {
                string pk = part[0].ToUpper ();
                if (_PathTable.ContainsKey (pk)) {
                    fullpath.Append (_PathTable[pk]);
                }

                fullpath.Append (Path.DirectorySeparatorChar);
                fullpath.Append (part[1]);
            } else {
                fullpath.Append (stringValue);
            }

            return fullpath.ToString ();
        }

        /// <summary>
        /// Records that property should receive the Name of the object imported under svalue.
        /// ImportMainPart writes the name after the whole file is read, so the referenced object
        /// may be defined later in the file.
        /// </summary>
        public bool _TransferName (string svalue, IPropertyBase property) {
            if (!_ImportTable.ContainsKey (svalue)) {
                return false;
            }

            _ImportListEntry l = _ImportTable[svalue];
            if (l == null) {
                return false;
            }

            this.TransferName.Add (property, l.ObjectID);
            return true;
        }

        /// <summary>
        /// Resolves a reference value to an object ID. An identifier must be a name in
        /// _ImportTable; if its entry is a forward declaration, the property is queued for later
        /// patching and idValue stays Null. A string is tried as a path, then as an imported name,
        /// then as an enum value of the property's type. A known name with a null entry gives true
        /// with Null. The symbol is consumed in every case.
        /// </summary>
        public bool _ImportObjectID (HashSet<ImportSymbol> followers, IPropertyBase property, out ObjectID idValue) {
            bool result = false;
            idValue = ObjectID.Null;
            if (property == null || property.PropertyType == null) {
                Log.Error ("property oder propertyType == null");
            } else {
                switch (_symbol) {
                    case ImportSymbol.Ident:
                        if (_ImportTable.ContainsKey (_ID)) {
                            _ImportListEntry l = _ImportTable[_ID];
                            if (l != null) {
                                if (l.ForwardProperties != null) {
                                    l.ForwardProperties.Add (property);
                                } else {
                                    idValue = l.ObjectID;
                                }
                            }

                            result = true;
                        }

                        break;

                    case ImportSymbol.Sconst:
                        ObjectID pathValue = _TranslatePath2ID (_Sval);
                        if (pathValue.IsValid ()) {
                            idValue = pathValue;
                            result = true;
                        } else if (_ImportTable.ContainsKey (_Sval)) {
                            _ImportListEntry l = _ImportTable[_Sval];
                            if (l != null) {
                                if (l.ForwardProperties != null) {
                                    l.ForwardProperties.Add (property);
                                } else {
                                    idValue = l.ObjectID;
                                }
                            }

                            result = true;
                        } else {
                            // The enum key is '<property type name>\<VALUE upper-cased>', the same
                            // form _ImportTranslations built from the class object's name in a
                            // VALUES section.
                            string FieldKeyString = property.PropertyType.Name + _BackSlash + _Sval.ToUpper ();
                            if (!string.IsNullOrEmpty (_Sval)) {
                                if (_EnumTable.ContainsKey (FieldKeyString)) {
                                    idValue = _EnumTable[FieldKeyString];
                                    if (_EnumTempValues.ContainsKey (FieldKeyString)) {
                                        // The temp text is split at '='; a key already present in
                                        // TempValues for this object is only logged.
                                        string[] parts = _EnumTempValues[FieldKeyString].Split (new char[] { '=' });
                                        if (parts != null && 1 < parts.Length) {
                                            if (!TempValues.ContainsKey (parts[0])) {
                                                TempValues.Add (parts[0], parts[1]);
                                            } else {
                                                Log.Warn ("Key " + parts[0] + " already in TempValues");
                                            }
                                        }
                                    }

                                    result = true;
                                } else {
                                    Log.Warn (string.Format ("Field:{0}   Value nicht gefunden:{1} symbol:{2} line:{3}", _currentFieldName, FieldKeyString, _symbol, _lineCount));
                                }
                            }
                        }

                        break;
                }
            }

            _NextSymbol ();

            return result;
        }

        /// <summary>
        /// Finds the translation for the current field name in the table of classID. If absent
        /// there, it recurses into the class's base type and copies a hit into the derived class's
        /// table, so later lookups are direct. The recursion stops at the first class without a
        /// translation table and returns null.
        /// </summary>
        private _FieldDefinition findComplexField (ObjectID classID, string fieldName) {
            int classIndex;
            if (!_ReverseClassIndexTable.TryGetValue (classID, out classIndex))
                return null;
            _ClassFieldsTable classFields;
            _ClassIndexTable.TryGetValue (classIndex, out classFields);
            if (classFields == null)
                return null;
            if (classFields.FieldTable.ContainsKey (_currentFieldName)) {
                return classFields.FieldTable[_currentFieldName];
            }
            ObjectType cType = this.m_Repository.TryGetObject (classID)?.ObjectValue as ObjectType;
            if (cType == null)
                return null;
            _FieldDefinition field = findComplexField (cType.BaseType, fieldName);
            if (field == null)
                return null;
            _ClassIndexTable.TryGetValue (classIndex, out classFields);
            if (classFields != null) {
                classFields.FieldTable.Add (_currentFieldName, field);
            }

            return field;
        }

        /// <summary>
        /// Parses one 'FIELD: value' entry of an object body, with _ID holding the field name and
        /// objectID the object being filled. A translated field has its value parsed by its
        /// ComplexField member into the object's property. A dummy field stores its value in
        /// TempValues, and an unknown field is logged and its value skipped. A missing colon logs
        /// an error and skips to followers, which include the next field name and '}'.
        /// </summary>
        private void ImportFieldDefinition (HashSet<ImportSymbol> followers, ObjectID objectID) {
            bool dummyfield = false;
            ComplexField fieldMember = null;
            IPropertyBase fieldProperty = null;

            _FieldDefinition fieldDefinition = null;
            _currentFieldName = _ID;
            if (objectID.IsValid ()) {
                Object objParent = this.m_Repository.TryGetObject (objectID)?.ObjectValue;
                if (objParent != null) {
                    fieldDefinition = findComplexField (objParent.Class, _currentFieldName);
                    if (fieldDefinition != null) {
                        if (fieldDefinition.FieldID.Equals (Guid.Empty)) {
                            dummyfield = true;
                        }

                        // For extended fields the object's own name is stored in the shared
                        // definition, so a sub object created by _CreateExtended gets the parent's
                        // name.
                        if (fieldDefinition.Extended) {
                            fieldDefinition.SubObjectName = objParent.Name;
                        }

                        fieldProperty = objParent[fieldDefinition.FieldID];
                        objParent._ComplexType._FieldIDTable.TryGetValue (fieldDefinition.FieldID, out fieldMember);
                    } else {
                        Warning (string.Format ("NOFLDCLS No field {0} in {1} Class {{{2}}} {3}", _currentFieldName, objParent.Name, objParent.Class, objParent._ComplexType.FullPath ()));
                    }
                }
            }

            _NextSymbol ();

            if (_symbol == ImportSymbol.Colon) {
                _NextSymbol ();
                if (dummyfield) {
                    // A dummy value is typed by its token: float for Dconst and Rconst, int for
                    // Iconst, an OADateTime for a hex pair, bool for TRUE or FALSE, and otherwise
                    // the upper-cased identifier or the string. If the field name is already in
                    // TempValues, this is logged and the value is not read here.
                    if (!TempValues.ContainsKey (_currentFieldName)) {
                        string s;
                        switch (_symbol) {
                            case ImportSymbol.Dconst:
                                float d = (float) _Dval;
                                TempValues.Add (_currentFieldName, d);
                                _NextSymbol ();
                                break;

                            case ImportSymbol.Rconst:
                                float r = (float) _Rval;
                                TempValues.Add (_currentFieldName, r);
                                _NextSymbol ();
                                break;

                            case ImportSymbol.Iconst:
                                int i = (int) _Ival;
                                TempValues.Add (_currentFieldName, i);
                                _NextSymbol ();
                                break;

                            // A single hex constant without a second one stores nothing, and the
                            // token after it stays current.
                            case ImportSymbol.Xconst:
                                _NextSymbol ();
                                if (_symbol == ImportSymbol.Xconst) {
                                    OADateTime dt = _DateTime;

                                    TempValues.Add (_currentFieldName, dt);
                                    _NextSymbol ();
                                }

                                break;

                            case ImportSymbol.Ident:
                                if (_ID == "TRUE") {
                                    TempValues.Add (_currentFieldName, true);
                                } else if (_ID == "FALSE") {
                                    TempValues.Add (_currentFieldName, false);
                                } else {
                                    TempValues.Add (_currentFieldName, _ID);
                                }

                                _NextSymbol ();

                                break;

                            case ImportSymbol.Sconst:
                                if (_readString (followers, out s)) {
                                    TempValues.Add (_currentFieldName, s);
                                }

                                break;

                            default:
                                Log.Error (string.Format ("key {0} in class {1} unkown type {2}", _currentFieldName, m_ClassName, _symbol));
                                _NextSymbol ();
                                break;
                        }
                    } else {
                        Log.Error ("key " + _currentFieldName + " of class " + m_ClassName + " already in table TempValues");
                    }
                } else if (fieldMember != null) {
                    if (fieldDefinition.Extended) {
                        fieldMember._ImportOAextended (fieldProperty, this, fieldDefinition, followers);
                    } else {
                        fieldMember._ImportOA (fieldProperty, this, followers);
                    }
                } else {
                    // ignore results
                    _NextSymbol ();
                    // With no member for the field, one value token is skipped. For each following
                    // StringNewline, the rest of the current line is dropped before the next token
                    // is read.
                    while (_symbol == ImportSymbol.StringNewline) {
                        this._NextLine ();
                        _NextSymbol ();
                    }
                }
            } else {
                this._Error (MessageCode.OA_SYNCOLON);
                this._SkipSymbols (followers);
            }
        }

        /// <summary>
        /// Called back by ComplexField._ImportOAextended for fields with an Extended definition. A
        /// name from _ImportTable returns its object's ID. With an item table, the string value is
        /// looked up there. With a sub class, the value is imported into the sub field of a child
        /// object of that class, and the child's ID is returned. Null is returned when nothing
        /// matches.
        /// </summary>
        public ObjectID _CreateExtended (IPropertyBase parent, object fieldDefinition, HashSet<ImportSymbol> followers) {
            if (parent == null)
                return ObjectID.Null;

            _FieldDefinition def = fieldDefinition as _FieldDefinition;
            if (def == null)
                return ObjectID.Null;
            switch (_symbol) {
                // An identifier that is not an imported name falls through to the item table or
                // sub object handling without being consumed.
                case ImportSymbol.Ident:
                    if (_ImportTable.ContainsKey (_ID)) {
                        ObjectID idValue = ObjectID.Null;
                        if (_ImportTable[_ID] != null)
                            idValue = _ImportTable[_ID].ObjectID;
                        _NextSymbol ();
                        return idValue;
                    }

                    break;
            }

            if (def.ItemTable != null) {
                string iname;
                if (!_readString (followers, out iname))
                    return ObjectID.Null;
                if (def.ItemTable.itemsMap == null)
                    return ObjectID.Null;

                if (def.ItemTable.itemsMap.ContainsKey (iname)) {
                    return def.ItemTable.itemsMap[iname];
                }

                return ObjectID.Null;
            }

            if (def.SubClassID.IsNull ()) {
                return ObjectID.Null;
            }

            // There is one child per sub class per object definition. The first field with this
            // sub class creates it under the parent, with the parent's name and ACL; later fields
            // reuse it through _SubObjects.
            Object childObject = null;
            if (_SubObjects.ContainsKey (def.SubClassID)) {
                childObject = parent._Repository.tryGet<Object> (_SubObjects[def.SubClassID]);
            } else {
                childObject = ((IObjectAccess) parent._Repository).Create<Object> (def.SubClassID);
                childObject.Name = def.SubObjectName;
                childObject.ACL = parent._This.ACL;
                childObject.Parent = parent._This.ObjectID;
                _SubObjects[def.SubClassID] = childObject.ObjectID;
            }

            if (childObject == null)
                return ObjectID.Null;
            ComplexField childcomplex = null;
            childObject._ComplexType._FieldIDTable.TryGetValue (def.SubFieldID, out childcomplex);
            IPropertyBase childprop = childObject[def.SubFieldID];
            if (childcomplex != null) {
                childcomplex._ImportOA (childprop, this, followers);
            }

            return childObject.ObjectID;
        }

        /// <summary>
        /// Parses '(class)' after an object name and returns a class index. The index is positive
        /// for a translated class and -999 for a class listed with a null ID, which is ignored. It
        /// is -1 for an unknown class, a Reference or a syntax error. m_ClassName keeps the class
        /// name for later messages, or '???' when the class is given by identifier.
        /// </summary>
        private int ImportClassReference (HashSet<ImportSymbol> followers) {
            int classindex = -1;

            m_ClassName = "???";

            if (_symbol == ImportSymbol.LeftParent) {
                _NextSymbol ();
                switch (_symbol) {
                    case ImportSymbol.Ident:
                        _ImportListEntry l;
                        if (!_ImportTable.TryGetValue (_ID, out l))
                            _Error ("OBJNOTFND Object not found :" + _ID);
                        if (l != null) {
                            IObjectProperty prop = this.m_Repository.TryGetObject (l.ObjectID);
                            if (prop != null && prop.ObjectValue._IsInstanceOf (Standard.ObjectTypeID)) {
                                classindex = l.ClassIndex;
                            } else {
                                _Error ("OBJNOTCLS Object is not a class :" + _ID);
                            }
                        }

                        _NextSymbol ();
                        break;

                    // Class names are compared upper-cased against the COMPLEX keys of the
                    // translation files.
                    case ImportSymbol.Sconst:
                        m_ClassName = _Sval.ToUpper ();
                        ObjectID ClassID = ObjectID.Null;
                        bool found = false;
                        if (_ClassEntryTable.ContainsKey (m_ClassName)) {
                            found = true;
                            if (_ClassEntryTable[m_ClassName] != null) {
                                classindex = _ClassEntryTable[m_ClassName].ClassIndex;
                                ClassID = _ClassEntryTable[m_ClassName].ClassID;
                            }
                        }

                        // A translated class whose object is not a ComplexType is logged and gets
                        // index -1.
                        if (ClassID.IsValid ()) {
                            IObjectProperty prop = this.m_Repository.TryGetObject (ClassID);
                            if (prop != null && !(prop.ObjectValue is ComplexType)) {
                                _Error ("OBJNOTCLS Object is not a class :" + m_ClassName);
                                classindex = -1;
                            }
                        } else if (found) {
                            classindex = -999; // dummy
                        } else {
                            _Error ("OBJNOTFND Object not found :" + m_ClassName);
                        }

                        _NextSymbol ();
                        break;

                    // A quoted reference is accepted by the syntax but names no class, so the
                    // index stays -1.
                    case ImportSymbol.Reference:
                        _NextSymbol ();
                        break;

                    default:
                        _Error ("CLASSREF Class Objectname omitted");
                        HashSet<ImportSymbol> skipset = _CloneSymbolSet (followers, ImportSymbol.RightParent);
                        this._SkipSymbols (skipset);
                        break;
                }

                if (_symbol == ImportSymbol.RightParent) {
                    _NextSymbol ();
                } else {
                    _Error (MessageCode.OA_SYNRPAREN);
                    _SkipSymbols (followers);
                }

                this._Accept (followers);
            } else {
                _Error (MessageCode.OA_SYNLPAREN);
                _SkipSymbols (followers);
            }

            return classindex;
        }

        /// <summary>
        /// Parses 'OBJECT name (class) { fields }' or 'OBJECT name (class) {}'. A body creates an
        /// object of the class, or fills the object made earlier by a forward declaration of the
        /// same name. It then reads the fields, calls _CompleteOAimport, and resolves predefined
        /// objects and pending forward references. '{}' creates the object early and marks its
        /// entry as forward. For a class index of 0 or less, the name is registered with a null
        /// entry and the body is skipped. Returns the object's ID or Null.
        /// </summary>
        private ObjectID ImportObjectDefinition (HashSet<ImportSymbol> followers) {
            string objectName = "";
            Dictionary forwarddict = null;
            ObjectID objid = ObjectID.Null;
            int classindex = -1;
            // Per-object state is reset first, so sub objects and dummy values do not carry over
            // from one object to the next.
            _SubObjects.Clear ();
            this.TempValues.Clear ();
            _NextSymbol ();

            if (_symbol == ImportSymbol.Ident) {
                objectName = _ID;
                _NextSymbol ();
                HashSet<ImportSymbol> referencesymbols = _CloneSymbolSet (followers, ImportSymbol.LeftBrace, ImportSymbol.ForwardSy);
                classindex = this.ImportClassReference (referencesymbols);
            } else {
                if (_symbol != ImportSymbol.LeftParent) {
                    _Error (MessageCode.OA_SYNIDENT);
                    _NextSymbol ();
                }

                HashSet<ImportSymbol> referencesymbols = _CloneSymbolSet (followers, ImportSymbol.LeftBrace, ImportSymbol.ForwardSy);
                classindex = this.ImportClassReference (referencesymbols);
            }

            Object obj = null;
            ImportOABase importBase = null;
            if (_symbol == ImportSymbol.LeftBrace) {
                if (0 < classindex) {
                    _ImportListEntry entry = null;
                    if (_ImportTable.ContainsKey (objectName)) {
                        entry = _ImportTable[objectName];
                        objid = entry.ObjectID;
                        obj = this.m_Repository.TryGetObject (objid)?.ObjectValue;
                    } else {
                        ObjectID classID = _ClassIndexTable[classindex].ClassID;
                        obj = this.m_Repository.create<Object> (classID, false);
                        if (obj != null) {
                            obj.ACL = m_ACL;
                            objid = obj.ObjectID;
                            entry = new _ImportListEntry (obj.Name, obj.ObjectID, classindex);
                            _ImportTable.Add (objectName, entry);
                            _ObjectTable.Add (obj.ObjectID, entry);
                        }
                    }

                    // Keywords are off inside the body, so every field name scans as Ident.
                    // _GetSymbol is called directly here, so this first token is not dumped.
                    _KeySyms_sensitive = false;
                    this._GetSymbol ();
                    // importBase is set only for a non-empty body, so PostProcessing runs only for
                    // objects that had fields.
                    if (_symbol != ImportSymbol.RightBrace && obj != null) {
                        importBase = obj as ImportOABase;
                    }

                    HashSet<ImportSymbol> fieldList = _CloneSymbolSet (followers, ImportSymbol.Ident, ImportSymbol.RightBrace);
                    // Each ImportFieldDefinition call consumes one field. The loop ends at '}' or
                    // at any other non-identifier token, which the brace check below reports.
                    while (_symbol == ImportSymbol.Ident) {
                        ImportFieldDefinition (fieldList, objid);
                    }

                    IObjectProperty prop = this.m_Repository.TryGetObject (objid);
                    if (prop != null) {
                        prop.ObjectValue._CompleteOAimport (this);
                        // The class may have a dictionary of predefined objects. If an object in
                        // it has the same class and name, ignoring case, it takes over the entry:
                        // later references resolve to it, and pending forward references are
                        // patched to it.
                        if (_PredefinedObjects != null && _PredefinedObjects.ContainsKey (prop.ObjectValue.Class)) {
                            forwarddict = ((IObjectAccess) this.m_Repository).TryGet<Dictionary> (_PredefinedObjects[prop.ObjectValue.Class]);
                            if (forwarddict != null && entry != null) {
                                foreach (ObjectID id in forwarddict.Objects) {
                                    IObjectProperty obj2 = this.m_Repository.TryGetObject (id);
                                    if (obj2 != null) {
                                        if (obj2.ObjectValue.Class.Equals (prop.ObjectValue.Class) &&
                                            obj2.ObjectValue.Name.ToUpper ().Equals (prop.ObjectValue.Name.ToUpper ())) {
                                            entry.ObjectID = obj2.ObjectValue.ObjectID;
                                            if (entry.ForwardProperties == null) {
                                                break;
                                            }

                                            foreach (IPropertyBase forwardProperty in entry.ForwardProperties) {
                                                IValueProperty<ObjectID> forwardID = forwardProperty as IValueProperty<ObjectID>;
                                                if (forwardID != null) {
                                                    forwardID.Value = entry.ObjectID;
                                                }
                                            }

                                            entry.ForwardProperties.Clear ();
                                            entry.ForwardProperties = null;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Forward references still pending are patched to the entry's ID, and the list
                    // is dropped so the entry no longer counts as forward.
                    if (entry?.ForwardProperties != null) {
                        foreach (IPropertyBase forwardProperty in entry.ForwardProperties) {
                            IValueProperty<ObjectID> forwardID = forwardProperty as IValueProperty<ObjectID>;
                            if (forwardID != null) {
                                forwardID.Value = entry.ObjectID;
                            }
                        }

                        entry.ForwardProperties.Clear ();
                        entry.ForwardProperties = null;
                    }

                    _KeySyms_sensitive = true;
                } else {
                    // The name is remembered with a null entry, so later references to it give
                    // true with a Null ID instead of being unknown. Index -999 (ignored class)
                    // skips the body without an error.
                    if (!_ImportTable.ContainsKey (objectName))
                        _ImportTable.Add (objectName, null);
                    if (classindex == -1) {
                        _Error ("... Class not defined");
                    }

                    _SkipToRbrace ();
                }

                if (_symbol == ImportSymbol.RightBrace) {
                    _NextSymbol ();
                } else {
                    _Error ("SYNRBRACE Syntax: right brace omittet");
                }
            } else if (_symbol == ImportSymbol.ForwardSy) {
                // A forward declaration acts only for a new, non-empty name; otherwise only the
                // '{}' is consumed.
                if (!string.IsNullOrEmpty (objectName) && !_ImportTable.ContainsKey (objectName)) {
                    if (0 < classindex) {
                        ObjectID classID = _ClassIndexTable[classindex].ClassID;
                        Object newObj = this.m_Repository.create<Object> (classID, false);
                        if (newObj != null) {
                            newObj.ACL = m_ACL;
                            objid = newObj.ObjectID;
                            _ImportListEntry entry = new _ImportListEntry (newObj.Name, newObj.ObjectID, classindex, true);
                            _ImportTable.Add (objectName, entry);
                            _ObjectTable.Add (newObj.ObjectID, entry);
                            // A matching predefined object here redirects the entry's ID but keeps
                            // ForwardProperties, so the body read later still patches the
                            // collected references.
                            if (!string.IsNullOrEmpty (newObj.Name) && _PredefinedObjects != null && _PredefinedObjects.ContainsKey (newObj.Class)) {
                                forwarddict = ((IObjectAccess) this.m_Repository).TryGet<Dictionary> (_PredefinedObjects[newObj.Class]);
                                if (forwarddict != null) {
                                    foreach (ObjectID id in forwarddict.Objects) {
                                        IObjectProperty obj2 = this.m_Repository.TryGetObject (id);
                                        if (obj2 != null) {
                                            if (obj2.ObjectValue.Class.Equals (newObj.Class) && obj2.ObjectValue.Name.ToUpper ().Equals (newObj.Name.ToUpper ())) {
                                                entry.ObjectID = obj2.ObjectValue.ObjectID;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } else {
                        _ImportTable.Add (objectName, null);
                    }
                }

                _NextSymbol ();
            } else {
                _Error ("SYNLBRACE Syntax: left brace omittet");
            }

            if (importBase != null) {
                importBase.PostProcessing (this);
            }

            _Accept (followers);
            return objid;
        }

        /// <summary>
        /// Only OBJECT declarations are parsed. For DICTIONARY, CLASS and TYPE a single token is
        /// consumed and Null returned, and the top-level loop then resynchronises.
        /// </summary>
        private ObjectID ImportObjectDeclaration (HashSet<ImportSymbol> followers) {
            switch (_symbol) {
                case ImportSymbol.ObjectSy:
                    return this.ImportObjectDefinition (followers);

                default:
                    _NextSymbol ();
                    break;
            }

            return ObjectID.Null;
        }

        /// <summary>
        /// Top-level loop: reads declarations until end of input and collects the IDs of those
        /// prefixed with EXPORTED. Unexpected tokens are logged and skipped up to the next
        /// declaration keyword. Returns null when no valid object was exported. Afterwards, queued
        /// name transfers are applied and class replacements run.
        /// </summary>
        public List<ObjectID> ImportMainPart () {
            List<ObjectID> exportedObjects = null;
            while (_symbol != ImportSymbol.EofSy) {
                ObjectID ObjID;
                if (_symbol == ImportSymbol.MainSy) {
                    _NextSymbol ();
                    if (_ObjectSymbols.Contains (_symbol)) {
                        ObjID = this.ImportObjectDeclaration (_MainSymbols);
                        if (ObjID.IsValid ()) {
                            if (exportedObjects == null) {
                                exportedObjects = new List<ObjectID> ();
                            }

                            exportedObjects.Add (ObjID);
                        }
                    } else {
                        _Error ("Exported : VELNENEX_MAINSYM OBJECT,DICTIONARY,CLASS or TYPE expected");
                        _SkipSymbols (_MainSymbols);
                    }
                } else {
                    // Declarations without EXPORTED are still imported, but their IDs are not
                    // returned.
                    if (_ObjectSymbols.Contains (_symbol)) {
                        ObjID = this.ImportObjectDeclaration (_MainSymbols);
                    } else {
                        _Error ("Object : VELNENEX_MAINSYM OBJECT,DICTIONARY,CLASS or TYPE expected");
                        _SkipSymbols (_MainSymbols);
                    }
                }
            }

            // Names are copied only now, after every object in the file has been created.
            foreach (KeyValuePair<IPropertyBase, ObjectID> nameTune in this.TransferName) {
                IObjectProperty obj = this.m_Repository.TryGetHeader (nameTune.Value);
                if (obj != null) {
                    IValueProperty<string> nameprop = nameTune.Key as IValueProperty<string>;
                    if (nameprop != null) {
                        nameprop.Value = obj.ObjectValue.Name;
                    }
                }
            }

            this.ReplaceClasses ();

            return exportedObjects;
        }

        /// <summary>
        /// Warning, _Warning and both _Error overloads append this text, giving the line count and
        /// the position after the current token.
        /// </summary>
        private string ShowCurrentPosition () {
            return string.Format ("line {0}  pos {1}", _lineCount, _linePosition);
        }

        public void Warning (string message) {
            Log.Warn (message + " " + ShowCurrentPosition ());
        }

        private void _Warning (MessageCode MsgCode) {
            Log.Warn (_ErrorMessage[MsgCode] + " " + ShowCurrentPosition () + " ");
        }

        private void _Error (MessageCode MsgCode) {
            Log.Error (_ErrorMessage[MsgCode] + " " + ShowCurrentPosition ());
        }

        private void _Error (string message) {
            Log.Error (message + "  " + ShowCurrentPosition ());
        }

        /// <summary>
        /// True for characters that Char.IsDigit accepts and for A to F in either case.
        /// </summary>
        internal static bool IsXDigit (char character) {
            if (Char.IsDigit (character))
                return true;
            if ("ABCDEFabcdef".IndexOf (character) > -1)
                return true;
            return false;
        }

        /// <summary>
        /// Imports into the object list of a Dictionary; any other object type is rejected with
        /// false.
        /// </summary>
        public bool ImportOA (string filename, Object dictValue, ObjectID aclID) {
            if (dictValue == null) {
                Log.Warn ("paramter dictvalue == null");
                return false;
            }

            Dictionary dict = dictValue as Dictionary;
            if (dict == null) {
                Log.Warn ("paramter dictvalue kein Dictionary");
                return false;
            }

            return this.ImportOA (filename, dictValue, aclID, dict.Objects);
        }

        /// <summary>
        /// Opens the file and primes the scanner with the first line and token. It sets the ACL for
        /// new objects: aclID when valid, else the target's ACL. After parsing, exported objects
        /// are appended to container unless invalid, the root alias, the target itself or already
        /// present, and the repository is synchronised after each append. Returns false when the
        /// file is missing, a parameter is null or nothing was exported.
        /// </summary>
        public bool ImportOA (string filename, Object dictValue, ObjectID aclID, IContainerValueProperty<ObjectID> container) {
            this._ImportTable.Clear ();
            this._ObjectTable.Clear ();
            if (File.Exists (filename)) {
                this._symbol = ImportSymbol.NoneSy;
                this._endOfInput = false;
                this._lineCount = 0;
                // The OA file is decoded with code page 1252, while the translation and item files
                // use 1250.
                reader = new StreamReader (filename, Encoding.GetEncoding (1252));
                // _NextLine must run before the first _NextSymbol, because _NextCh reads from
                // _lineBuffer.
                this._NextLine ();
                this._NextSymbol ();
            } else {
                Log.Warn ("Import file not found: " + filename);
                return false;
            }

            if (dictValue == null) {
                Log.Warn ("paramter dictvalue == null");
                return false;
            }

            if (container == null) {
                Log.Warn ("paramter container == null");
                return false;
            }

            Log.Info (">>>>> Import OA : " + filename + " -> " + dictValue._FullPath ('.'));
            if (aclID.IsValid ()) {
                m_ACL = aclID;
            } else {
                m_ACL = dictValue.ACL;
            }

            // The working-set figures are only logged.
            long memoryBefore = Process.GetCurrentProcess ().WorkingSet64;
            Log.Info ("Process.WorkingSet64 " + Util.BytesWithUnit (memoryBefore) + " before import");
            var mainObjects = this.ImportMainPart ();
            if (mainObjects == null) {
                Log.Warn ("NO main object found in " + filename);
                return false;
            }

            memoryBefore = Process.GetCurrentProcess ().WorkingSet64;
            Log.Info ("Process.WorkingSet64 " + Util.BytesWithUnit (memoryBefore) + " after import");

            if (0 < mainObjects.Count) {
                foreach (ObjectID id in mainObjects) {
                    if (!id.IsValid ())
                        continue;

                    if (id == Standard.RootAliasID) {
                        Log.Warn ("Imported ID == RootAliasID : " + id.ToString ());
                        continue;
                    }

                    if (dictValue.ObjectID == id) {
                        Log.Warn ("Imported ID == dictValue.ID : " + id.ToString ());
                        continue;
                    }

                    if (container.ContainsID (id)) {
                        Log.Warn (string.Format ("Folder {0}[{1}] already contains ID : {2}", dictValue._FullPath ('.'), dictValue.ObjectID, id.ToString ()));
                        continue;
                    }
                    ((IContainerBase) container).Append (Standard.ObjectClassID, id);
                    container._Repository._Synchronize ();
                }
            }

            if (reader != null) {
                reader.Close ();
                reader.Dispose ();
                reader = null;
            }

            Log.Info ("<<<<< Import OA : " + filename + " -> " + dictValue._FullPath ('.'));

            memoryBefore = Process.GetCurrentProcess ().WorkingSet64;
            Log.Info ("Process.WorkingSet64 " + Util.BytesWithUnit (memoryBefore) + " after appending imported objects");
            return true;
        }

        /// <summary>
        /// Registers newClassID as a class created during the import that replaces oldClassID. A
        /// later call with the same old ID overwrites the mapping.
        /// </summary>
        public void AddCreatedClass (ObjectID newClassID, ObjectID oldClassID) {
            if (_ClassTranslations == null) {
                _ClassTranslations = new Dictionary<ObjectID, ObjectID> ();
            }

            if (_CreatedClasses == null) {
                _CreatedClasses = new HashSet<ObjectID> ();
            }

            if (!_CreatedClasses.Contains (newClassID)) {
                _CreatedClasses.Add (newClassID);
            }

            _ClassTranslations[oldClassID] = newClassID;
        }

        /// <summary>
        /// True only for IDs that were passed as newClassID to AddCreatedClass.
        /// </summary>
        public bool IsAlreadyCreated (ObjectID id) {
            if (_CreatedClasses == null)
                return false;
            return _CreatedClasses.Contains (id);
        }

        /// <summary>
        /// For each created class, a base type or field data type that is a replaced class is
        /// pointed at its replacement. For a field whose type is a container, the container's
        /// component type is remapped instead. Classes not registered through AddCreatedClass are
        /// not touched.
        /// </summary>
        public void ReplaceClasses () {
            if (_ClassTranslations == null) {
                return;
            }

            if (_CreatedClasses == null) {
                return;
            }

            foreach (ObjectID classId in _CreatedClasses) {
                ObjectType cType = this.m_Repository.TryGetObject (classId)?.ObjectValue as ObjectType;
                if (cType != null) {
                    if (_ClassTranslations.ContainsKey (cType.BaseType)) {
                        cType.BaseType = _ClassTranslations[cType.BaseType];
                    }

                    foreach (ComplexField field in cType.Fields) {
                        if (field != null) {
                            if (_ClassTranslations.ContainsKey (field.DataType)) {
                                field.DataType = _ClassTranslations[field.DataType];
                            } else {
                                Container fieldContainer = ((IObjectAccess) this.m_Repository).TryGet<Container> (field.DataType);
                                if (fieldContainer != null) {
                                    if (_ClassTranslations.ContainsKey (fieldContainer.ComponentType)) {
                                        fieldContainer.ComponentType = _ClassTranslations[fieldContainer.ComponentType];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an identifier-like name. Letters are kept, with the first letter of each word
        /// upper-cased, and digits are kept. A leading digit gets '_' in front, and any other
        /// character is dropped and starts a new word. 'my field 2' gives MyField2 and '3d view'
        /// gives _3DView.
        /// </summary>
        public static string ConveniantName (string name) {
            if (string.IsNullOrEmpty (name))
                return name;

            StringBuilder newName = new StringBuilder ();
            bool firstLetterInWord = true;
            foreach (char chrSrc in name) {
                if (Char.IsLetter (chrSrc)) {
                    if (firstLetterInWord) {
                        newName.Append (Char.ToUpper (chrSrc));
                        firstLetterInWord = false;
                    } else {
                        newName.Append (chrSrc);
                    }
                } else if (Char.IsDigit (chrSrc)) {
                    if (0 < newName.Length) {
                        newName.Append (chrSrc);
                    } else {
                        newName.Append ('_');
                        newName.Append (chrSrc);
                    }
                } else {
                    firstLetterInWord = true;
                }

            }

            return newName.ToString ();
        }

        /// <summary>
        /// Rewrites the argument of each EFT('...') call in an expression with ConveniantName and
        /// leaves other text unchanged. A match preceded by a letter ends the rewriting, and the
        /// rest is copied as is. x+EFT('my name') gives x+EFT('MyName').
        /// </summary>
        public string ConveniantClassName (string expression) {
            var convomatic = new StringBuilder ();
            string analyze = expression;
            while (true) {
                int idx = analyze.IndexOf ("EFT('");
                if (idx == 0 || (0 < idx && !Char.IsLetter (analyze[idx - 1]))) {
                    if (0 < idx) {
                        convomatic.Append (analyze.Substring (0, idx));
                    }

                    convomatic.Append ("EFT('");
                    int endpos = analyze.Substring (idx + 5).IndexOf ("')");
                    convomatic.Append (ConveniantName (analyze.Substring (idx + 5, endpos)));
                    convomatic.Append ("')");
                    analyze = analyze.Substring (idx + 5 + endpos + 2);
                } else {
                    break;
                }
            }

            convomatic.Append (analyze);

            return convomatic.ToString ();
        }
    }
}
