/*
 * Stores a list of field references and answers whether a given field belongs to the catalog for a
 * given complex type. ContainsFields maps class IDs to sets of field GUIDs and is built from
 * Fields on first use. Contains adds entries for subtypes by merging the sets of all listed
 * supertypes and caches the result. Because the map is cached, later changes to Fields are seen
 * only after ContainsFields is reset through its setter.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Types;

namespace VELNENEX.Core {
  public class FieldCatalog : Object {
    public const string _ClassIDString = "1b1ce29f-9a2c-4a99-9758-308e808c1714";

    #region Constructors
    public FieldCatalog(IComplexProperty parent) : base(parent) { }

    public override void _Initialize() {
      base._Initialize();
    }
    #endregion

    #region Management
    private Dictionary<ObjectID, HashSet<Guid>> m_ContainsFields;
    public Dictionary<ObjectID, HashSet<Guid>> ContainsFields {
      get {
        if (m_ContainsFields == null) {
          BuildContains();
        }
        return m_ContainsFields;
      }
      set { m_ContainsFields = value; }
    }

    /// <summary>
    /// Skips entries with an invalid class ID or an empty field GUID, and duplicates collapse in
    /// the set. Its call to ContainsFields.Add goes through the getter, which finds the new map
    /// already set and does not rebuild.
    /// </summary>
    private void BuildContains() {
      m_ContainsFields = new Dictionary<ObjectID, HashSet<Guid>>();
      foreach (FieldReference.Data field in Fields) {
        var classId = field.ClassID;
        if (classId.IsValid()) {
          var fieldId = field.FieldID;
          if (! fieldId.Equals(Guid.Empty)) {
            HashSet<Guid> guids;
            if (!m_ContainsFields.TryGetValue(field.ClassID, out guids)) {
              guids = new HashSet<Guid>();
              guids.Add(field.FieldID);
              ContainsFields.Add(field.ClassID, guids);
            } else {
              if (!guids.Contains(field.FieldID)) {
                guids.Add(field.FieldID);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns false when the type is not in the repository. Example: Fields lists F on class A,
    /// and B derives from A. Contains(B, F) finds no entry for B, unions A's set into a new one,
    /// stores it under B and returns true; later calls for B use the stored set.
    /// </summary>
    public bool Contains(ObjectID complexTypeID, Guid fieldID) {
      IRepository repos = this._Repository;
      bool result = false;
      var complexType = repos.TryGet<ComplexType>(complexTypeID);
      if (complexType != null) {
        HashSet<Guid> fieldGuids = null;
        if (ContainsFields.TryGetValue(complexTypeID, out fieldGuids)) {    // look for direct list
          result = fieldGuids.Contains(fieldID);
        } else {                                                            // create a new (inheriticated) list
          fieldGuids = new HashSet<Guid>();
          foreach (var objID in m_ContainsFields.Keys) {                    // for all type with fields
            if (complexType.IsSubclassOf(objID)) {                          // is our typ a subtype of this one?
              fieldGuids.UnionWith(this.ContainsFields[objID]);             // += the list for this type
            }
          }
          this.ContainsFields.Add(complexTypeID, fieldGuids);               // add the list to ContainsFields
          result = fieldGuids.Contains(fieldID);                            // and return the result
        }
      }
      return result;
    }
    #endregion
    # region Standard Field-Properties

    internal static ComplexField _m_field_Fields;
    private IContainerValueProperty<FieldReference.Data> _m_prop_Fields;
    public static readonly Guid _fieldID_Fields = new Guid("537cbaf8-98d6-4364-ab97-43274a927f01");
    public static ComplexField _field_Fields {
      get { return _m_field_Fields; }
      set { _m_field_Fields = value; }
    }
    public virtual IContainerValueProperty<FieldReference.Data> _prop_Fields {
      get {
        // Created on first access from the field ID.
        if (this._m_prop_Fields == null) {
          this._CreateProperty<IContainerValueProperty<FieldReference.Data>>(_fieldID_Fields, ref this._m_prop_Fields);
        }
        return this._m_prop_Fields;
      }
      set {
        this._m_prop_Fields = value;
      }
    }
    public IContainerValueProperty<FieldReference.Data> Fields {
      get {
        return this._prop_Fields;
      }
      set {
        this._prop_Fields = value;
      }
    }
    # endregion
    # region Standard ClassProperties
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
    #endregion
  }
}
