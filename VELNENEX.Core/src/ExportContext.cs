/*
 * Writes an object, and everything it pulls in, to XML files. Export seeds a queue with the top
 * object, and ProcessObjects drains it, writing one Object element per ID and letting each
 * object's type queue more IDs through AddObject. A static done-set shared by every instance keeps
 * an ID from being written twice, even across the nested contexts that _ExportObject creates for
 * separately stored dictionary entries. Output rolls over to a numbered file with a Continue
 * pointer once the current file passes 512 MiB. Construction opens the first file and its root
 * element, Export writes into it, and Close releases the stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using log4net;
using Tools.General.Strings;
using VELNENEX.Core;

namespace VELNENEX.Core {
  /// <summary>
  /// Writes one export into a chain of XML files. Each file holds an VELNENEX root element and is
  /// closed only after a Continue element names the next file.
  /// </summary>
  public class ExportContext : IExportContext {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private const int Version = 10;
    private System.Xml.XmlWriter m_Writer;
    private IRepository m_Repository;
    /// <summary>
    /// Static, so it is shared by every ExportContext in the process. It is created once and
    /// emptied only when a constructor gets reset true, which lets nested exports skip objects that
    /// an outer export already wrote.
    /// </summary>
    private static Dictionary<ObjectID, bool> m_Done;
    /// <summary>
    /// FIFO of IDs still to write. Add filters invalid and already-done IDs, and ProcessObjects
    /// checks the done-set again on dequeue because one ID can be queued twice before it is
    /// written.
    /// </summary>
    private Queue<ObjectID> m_Remaining;
    private ObjectID m_Group;
    private bool m_ExportDictSeparate;

    private Stream m_Stream;
    private System.Xml.XmlWriterSettings m_Settings;

    private string m_DirectoryName;
    private string m_FileName;
    private string m_Extension;
    private string m_FilePath;

    private string m_FileNameWithExtension;

    /// <summary>
    /// Size threshold in bytes, checked after each written object. The file only switches between
    /// objects, so a file can exceed it by up to one object.
    /// </summary>
    private long m_MaxFileLength;
    /// <summary>
    /// Number of file paths generated so far. _NextFilePath uses the value before incrementing it,
    /// so the first file has no suffix and later ones get _1, _2 and so on.
    /// </summary>
    private int m_FileCount;

    private int m_ObjectCount;

    /// <summary>
    /// list of object with an ID from this container
    /// </summary>
    private List<ObjectID> _InteralReferences;

    public System.Xml.XmlWriter Writer {
      get { return m_Writer; }
    }

    #region Constructors

    /// <summary>
    /// Splits filepath into directory, base name and extension for later numbering, opens the first
    /// file at once and prepares the shared done-set. With reset false, objects already marked done
    /// by an earlier context are skipped. A path with no directory part writes to ".".
    /// </summary>
    public ExportContext(IRepository repository, string filepath, bool reset, bool exportdictseparate) {
      m_Repository = repository;
      m_Settings = new System.Xml.XmlWriterSettings();
      m_Settings.Indent = true;
      m_Settings.IndentChars = "  ";
      m_Settings.OmitXmlDeclaration = false;
      m_Settings.NewLineOnAttributes = false;
      m_DirectoryName = Path.GetDirectoryName(filepath);
      if (string.IsNullOrEmpty(m_DirectoryName)) {
        m_DirectoryName = ".";
      }
      m_FileName = Path.GetFileNameWithoutExtension(filepath);
      m_Extension = Path.GetExtension(filepath);

      m_ExportDictSeparate = exportdictseparate;
      if (m_ExportDictSeparate) {
        Options |= ExportOptions.SeparateDicts;
      }

      // 512 MiB, which is 536,870,912 bytes and still fits in an int before widening.
      m_MaxFileLength = 512 * 1024 * 1024;
      m_FileCount = 0;
      m_Stream = null;
      _NextFilePath();
      _OpenFile(m_FilePath);

      if (m_Done == null) {
        m_Done = new Dictionary<ObjectID, bool>();    
      }
      if (reset) {
        m_Done.Clear();
      }
      m_Remaining = new Queue<ObjectID>();
    }

    /// <summary>
    /// Builds the next name from the base name, the count and the extension. With base "export" and
    /// ".xml", count 0 gives "export.xml" and count 1 gives "export_1.xml". The logged length is
    /// that of the file still open, or 0 before the first file.
    /// </summary>
    private void _NextFilePath() {
      var sb = new StringBuilder();
      sb.Append(m_FileName);
      if (0 < m_FileCount) { 
        sb.Append("_").Append(m_FileCount.ToString());
      }      
      sb.Append(m_Extension);
      m_FileNameWithExtension = sb.ToString();
      sb.Clear();
      sb.Append(m_DirectoryName).Append(Path.DirectorySeparatorChar);
      sb.Append(m_FileNameWithExtension);
      m_FilePath = sb.ToString();

      Log.InfoFormat("next file:{0} L={1}", m_FilePath, this.Length);
      m_FileCount += 1;
    }

    /// <summary>
    /// FileMode.Create overwrites an existing file. The root element stays open until Export or a
    /// rollover closes it, so attributes on it must be written before any content.
    /// </summary>
    private void _OpenFile(string filepath) {
      m_Stream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
      m_Writer = System.Xml.XmlWriter.Create(m_Stream, m_Settings);
      Writer.WriteStartDocument(true);
      Writer.WriteStartElement("VELNENEX");
    }

    public long Length {
      get {
        return m_Stream == null ? 0 : m_Stream.Length;
      }
    }

    #endregion

    #region Properties

    public ExportOptions Options { get; set; }

    private ObjectID m_TopObject;
    private ObjectID TopObject {
      get { return m_TopObject; }
      set { m_TopObject = value; }
    }

    private bool m_ProcessingTopObject;
    private bool ProcessingTopObject {
      get { return m_ProcessingTopObject; }
      set { m_ProcessingTopObject = value; }
    }

    #endregion

    /// <summary>
    /// Queues only valid IDs that are not yet done. This check does not stop the same ID from being
    /// queued twice before it is processed.
    /// </summary>
    private void Add(ObjectID obj) {
      if (obj.IsValid() && !m_Done.ContainsKey(obj)) {
        m_Remaining.Enqueue(obj);
      }
    }

    public string GetReference(ObjectID id) {
      return id.ToString();
    }

    /// <summary>
    /// Add the referenced object of a reference-property to the export
    /// </summary>
    /// <param name="src"></param>
    public void AddObject(IValueProperty<ObjectID> src) {
      // Inclusion depends on how the referenced object relates to the property's host: it must
      // share the host's group, be a group leader whose parent is the host, or be a parentless
      // group leader, which is also logged as a warning. Anything else, or an ID missing from the
      // repository, is left out. IsExternalReference applies the same three tests.
      if (src != null) {
        Object referencedObj = m_Repository.tryGet<Object>(src.Value);
        if (referencedObj != null) {
          Object host = src._This;
          if (referencedObj._GroupID == host._GroupID) {
            Add(src.Value);
          }
          else if (referencedObj.Parent == host.ObjectID) {
            if (referencedObj._IsGroupLeader) {
              Add(src.Value);
            }
          }
          else if (referencedObj.Parent.IsNull() && referencedObj._IsGroupLeader) {
            Add(src.Value);
            Log.WarnFormat("(ExportContext) Parent is NULL! ID: {0} Name: {1}", referencedObj.ObjectID, referencedObj.Name);
          }
        }
      }
    }

    /// <summary>
    /// true if a reference-property points to an object not in the export context
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public bool IsExternalReference(IValueProperty<ObjectID> src) {
      // Null properties and missing objects return false, so they count as internal but are not
      // recorded. Each internal match is appended to _InteralReferences, which ProcessObjects must
      // have created beforehand.
      if (src == null) return false;

      Object referencedObj = m_Repository.tryGet<Object>(src.Value);
      if (referencedObj == null) {
        return false;
      }

      Object host = src._This;
      if (referencedObj._GroupID == host._GroupID) {
        _InteralReferences.Add(src.Value);
        return false;
      }

      if (referencedObj.Parent == host.ObjectID && referencedObj._IsGroupLeader) {
        _InteralReferences.Add(src.Value);
        return false;
      }

      if (referencedObj.Parent.IsNull() && referencedObj._IsGroupLeader) {
        _InteralReferences.Add(src.Value);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Drains the queue until it is empty. Writing an object can enqueue more through AddObject, so
    /// the loop covers everything reachable under the inclusion rules. Objects missing from the
    /// repository are logged and skipped, but each new dequeued ID still counts toward
    /// m_ObjectCount.
    /// </summary>
    private void ProcessObjects(ObjectID mainID) {
      var sb = new StringBuilder();

      while (m_Remaining.Count > 0) {
        var objectId = m_Remaining.Dequeue();
        if (!m_Done.ContainsKey(objectId)) {
          m_ObjectCount++;
          var objProperty = m_Repository.getLocalObject(objectId);
          if (objProperty != null) {
            var exportObj = objProperty.ComplexValue as Object;
            // Separate-dictionary path, taken only when the option is on and the object has a
            // distinguished property. Its Object element holds only the references judged
            // external, and its internal ones go to files of their own.
            if ((exportObj != null) && (exportObj._DistinguishedProperty != null) && (m_ExportDictSeparate)) {
              // place object in a separate file
              m_Done.Add(objectId, true);
              var exportObjId = exportObj.ObjectID;
              Writer.WriteComment("   ");
              var comment = new StringBuilder();
              comment.Append(" Object=");
              comment.Append(exportObj.Name);
              comment.Append(" Class=");
              comment.Append(exportObj._Property.ComplexValueType.Name);
              comment.Append(" ");
              Writer.WriteComment(comment.ToString());
              Writer.WriteComment("   ");
              Writer.WriteStartElement("Object");
              Writer.WriteAttributeString("ID", exportObjId.ToString());
              Writer.WriteAttributeString("Class", exportObj.Class.ToString());
              // Cleared before the type exports, so it holds only the references recorded while
              // this object's external references are written.
              if (_InteralReferences == null) {
                _InteralReferences = new List<ObjectID>();
              } else {
                _InteralReferences.Clear();
              }
              // The last argument is false only for the main object of this export.
              objProperty.ComplexValueType._ExportExternalReferences(this, objProperty, ! exportObjId.Equals(mainID));
              Writer.WriteEndElement();
              if (0 < _InteralReferences.Count) {
                // prepare a directory and name for all interal objects
                var dictIndex = 0;
                var appendix = "";
                string directory;
                string baseDirectory;
                string path;
                bool done = false;
                // Picks a fresh directory beside the current file: if "Colors" exists it tries
                // "Colors_1", then "Colors_2", and creates the first free one.
                do {
                  directory = Tools.General.Util.CorrectPathname(exportObj.Name) + appendix;
                  baseDirectory = Path.GetDirectoryName(m_FilePath);
                  path = baseDirectory + Path.DirectorySeparatorChar + directory;
                  if (Directory.Exists(path)) {
                    // try another
                    ++dictIndex;
                    appendix = "_" + dictIndex.ToString();
                  } else {
                    Directory.CreateDirectory(path);
                    done = true;
                  }
                } while (! done);

                // Each internal object gets a File element with its relative path and Target set
                // to the outer dictionary's ID, then is exported into that file by a separate
                // context. exportObjId was captured before exportObj is reused here.
                foreach (var innerId in _InteralReferences) {
                  objProperty = m_Repository.getLocalObject(innerId);
                  if (objProperty != null) {
                    exportObj = objProperty.ComplexValue as Object;
                    if (exportObj != null) {
                      string name = FileName.MakeValid(exportObj.Name, false);
                      var nameIndex = 0;
                      var nameAppendix = "";
                      done = false;
                      string relativeFilename;
                      string absoluteFilename;
                      // Files follow the same collision scheme, "Red.xml" then "Red_1.xml".
                      // Standard property types get a "$" prefix, so "$Red.xml" and "Red.xml"
                      // never clash.
                      do {
                        sb.Length = 0;
                        sb.Append(directory);
                        sb.Append(Path.DirectorySeparatorChar);
                        if (exportObj.Class.Equals(Standard.ObjectTypeID)) {
                          sb.Append("$");        // it's a Standard-PropertyType
                        }
                        sb.Append(name).Append(nameAppendix).Append(".xml");
                        relativeFilename = sb.ToString();
                        sb.Length = 0;
                        sb.Append(baseDirectory);
                        sb.Append(Path.DirectorySeparatorChar);
                        sb.Append(relativeFilename);
                        absoluteFilename = sb.ToString();
                        if (File.Exists(absoluteFilename)) {
                          ++nameIndex;
                          nameAppendix = "_" + nameIndex.ToString();
                        } else {
                          done = true;
                        }
                      } while (! done);
                      Writer.WriteStartElement("File");
                      Writer.WriteAttributeString("Path", relativeFilename);
                      Writer.WriteAttributeString("Target", exportObjId.ToString());
                      Writer.WriteEndElement();

                      _ExportObject(m_Repository.BaseRepository, exportObj, absoluteFilename);
                    }
                  }
                }
              }

            } else {
              m_Done.Add(objectId, true);
              ProcessingTopObject = (objectId == TopObject);

              Writer.WriteComment("   ");
              var comment = new StringBuilder();
              comment.Append(" Object=");
              comment.Append(exportObj.Name);
              comment.Append(" Class=");
              comment.Append(exportObj._Property.ComplexValueType.Name);
              comment.Append(" ");
              Writer.WriteComment(comment.ToString());
              Writer.WriteComment("   ");
              Writer.WriteStartElement("Object");
              Writer.WriteAttributeString("ID", objectId.ToString());
              Writer.WriteAttributeString("Class", exportObj.Class.ToString());

              // The top object is written through _ExportTopObject and every other object through
              // _ExportComplex.
              if (objectId.Equals(TopObject)) {
                objProperty.ComplexValueType._ExportTopObject(this, objProperty);
              } else {
                objProperty.ComplexValueType._ExportComplex(this, objProperty);
              }

              Writer.WriteEndElement();

              // On rollover, the Continue element names the next file relative to this one. The
              // root is then closed and the writer and stream released before the new file opens,
              // and the new file starts with a comment naming the previous one.
              if (m_MaxFileLength < this.Length) {
                var prevFile = m_FileNameWithExtension;
                _NextFilePath();
                Writer.WriteStartElement("Continue");
                Writer.WriteAttributeString("Path", m_FileNameWithExtension);
                Writer.WriteEndElement();
                Writer.WriteEndElement();
                Writer.Close();
                m_Stream.Close();
                _OpenFile(m_FilePath);
                Writer.WriteComment(string.Format(" continue from {0} ", prevFile));      
              }
            }
          } else {
            Log.ErrorFormat("Export -- Object {0} not found in Repository", objectId);
          }
        }
      }
}

    /// <summary>
    /// KeyValue entries whose name starts with "view[" or "layout[" in any case, and any
    /// IExportComplete object, go to an ExportViewContext on the base repository. All others go to
    /// a nested ExportContext with reset false, which shares the done-set so nothing already
    /// written is repeated. Each context writes and closes its own file before returning.
    /// </summary>
    protected virtual void _ExportObject(IRepository repository, Object expobj, string filepath) {
      if (expobj != null) {
        IExportContext exploctx = null;
        bool doExportView;
        if (expobj is KeyValue) {
          doExportView = expobj.Name.ToLower().StartsWith("view[") || expobj.Name.ToLower().StartsWith("layout[");
        } else {
          doExportView = expobj is IExportComplete;
        }
        if (doExportView) {
          exploctx = new ExportViewContext(repository.BaseRepository, filepath);
        } else {
          exploctx = new ExportContext(repository, filepath, false, m_ExportDictSeparate);
        }
        exploctx.Export(expobj.ObjectID);
        exploctx.Close();
      }
    }

    /// <summary>
    /// Adds Version and Main attributes to the still-open root, runs the queue from the top object,
    /// then closes the root and the writer. By default the XmlWriter does not close the underlying
    /// stream, so Close must still be called. On any exception both are closed and the exception is
    /// rethrown.
    /// </summary>
    public void Export(ObjectID objID) {
      try {
        TopObject = objID;
        Object expobj = m_Repository.get<Object>(objID);
        m_Group = expobj.Group;

        Writer.WriteAttributeString("Version", string.Format("{0}.{1}", 1, 0));
        Writer.WriteAttributeString("Main", objID.ToString());

        m_ObjectCount = 0;
        Add(objID);
        ProcessObjects(objID);
        Writer.WriteEndElement();
        Writer.Flush();
        Writer.Close();
      } catch (Exception x) {
        Log.ErrorFormat("(ExportContext) {0}\n{1}", x.Message, x.StackTrace);
        Writer.Close();
        Close();
        throw;
      }
    }

    /// <summary>
    /// Releases the current file's stream and does nothing when no stream has been opened.
    /// </summary>
    public void Close() {
      if (m_Stream != null) {
        m_Stream.Close();
      }
    }
  }
}
