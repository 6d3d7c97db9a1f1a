/*
 * Makes object references a value type: a property of this type stores the ObjectID of another
 * repository object. Property creation picks a source, target, babbling or gossip property class
 * and hooks its change event, so the group manager is told of each reference change along with the
 * old ID. Display, traversal, export, import and copy all resolve the stored ID through the
 * repository and act on the referenced object. The static serializers write and read whole objects
 * in one layout: ID, class, version 3, a section byte, optional group data, the class again, then
 * the base type's payload.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using VELNENEX.Core.UsageHints;
using VELNENEX.Core;
using VELNENEX.Core.Modification;
using System.Xml.Schema;

namespace VELNENEX.Core.Types
{
    [PropertyTypeConstraint("BaseType", typeof(ObjectType), "Objects should only derive from Objects, not any other ComplexValue")]
    public class ObjectType : ComplexType
	{
        public static readonly ObjectID _ClassID = Standard.ObjectTypeID;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public ObjectType(IComplexProperty parent) : base(parent) { }
        
        /// <summary>
        /// Every new object type starts with Standard.ObjectClassID as its base type, in line with
        /// the PropertyTypeConstraint on this class.
        /// </summary>
        public override void _Initialize()
        {
            base._Initialize();
            this._prop_BaseType._Value = Standard.ObjectClassID;
        }

        public override Boolean IsObjectType()
        {
            return true;
        }

        public override Boolean IsClass()
        {
            return true;
        }

        /// <summary>
        /// Properties of this type hold ObjectID values, and the property factories below pass
        /// ObjectID as the value type.
        /// </summary>
        public override System.Type _UnderlyingValueType { get { return typeof(ObjectID); } }

        /// <summary>
        /// An initial expression alone still yields a SourceProperty; only a non-null expression
        /// delegate switches to TargetProperty. In both cases the valueType argument is replaced by
        /// ObjectID.
        /// </summary>
        public override IPropertyBase _CreateSourceProperty(Type valueType
                                               , IPropertyBase parent
                                               , System.Type parentIndexType
                                               , object parentIndex
                                               , object initExpression
                                               , System.Delegate expression)
        {
            IPropertyBase prop;
            if(expression == null) {
                prop = _CreateProperty( typeof(SourceProperty<,>)
                                           , typeof(ObjectID)
                                           , parent
                                           , parentIndexType
                                           , parentIndex
                                           , initExpression
                                           , expression);
            } else {
                prop = _CreateProperty( typeof(TargetProperty<,>)
                                           , typeof(ObjectID)
                                           , parent
                                           , parentIndexType
                                           , parentIndex
                                           , initExpression
                                           , expression);
            }

            // Properties that implement INotificationProperty report every change to
            // _ObjectID_ValueChanged; any other property gets no group tracking.
            INotificationProperty prop1 = prop as INotificationProperty;
            if(prop1 != null)
                prop1.ValueChanged += _ObjectID_ValueChanged;
            
            return prop;
        }
        
        /// <summary>
        /// Same choice as _CreateSourceProperty: BabblingProperty without an expression,
        /// GossipProperty with one, then the same change hook.
        /// </summary>
        public override IPropertyBase _CreateBabblingProperty(Type valueType
                                                             , IPropertyBase parent
                                                             , System.Type parentIndexType
                                                             , object parentIndex
                                                             , object initExpression
                                                             , System.Delegate expression)
        {
            IPropertyBase prop;
            if(expression == null)
            {
                prop = _CreateProperty(typeof(BabblingProperty<,>)
                                         , typeof(ObjectID)
                                         , parent
                                         , parentIndexType
                                         , parentIndex
                                         , initExpression
                                         , expression);
            }
            else
            {
                prop = _CreateProperty(typeof(GossipProperty<,>)
                                         , typeof(ObjectID)
                                         , parent
                                         , parentIndexType
                                         , parentIndex
                                         , initExpression
                                         , expression);
            }

            INotificationProperty prop1 = prop as INotificationProperty;
            if(prop1 != null)
                prop1.ValueChanged += _ObjectID_ValueChanged;

            return prop;
        }
        
        /// <summary>
        /// Proxy properties get no initial value or expression and, unlike the two factories above,
        /// are not hooked to _ObjectID_ValueChanged.
        /// </summary>
        public override IPropertyBase _CreateProxyProperty( Type valueType
                                                          , IPropertyBase parent
                                                          , System.Type parentIndexType
                                                          , object parentIndex)
        {
            IPropertyBase prop = _CreateProperty( typeof(ProxyProperty<,>)
                                                , typeof(ObjectID)
                                                , parent
                                                , parentIndexType
                                                , parentIndex
                                                , null
                                                , null);
            return prop;
        }

        /// <summary>
        /// Passes the property and its previous ID to the repository's group manager. Nothing
        /// happens when the sender holds no ObjectID or the repository has no group manager.
        /// </summary>
        private void _ObjectID_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            IValueProperty<ObjectID> prop = sender as IValueProperty<ObjectID>;
            if(prop != null)
            {
                IGroupManager mgr = GroupManager.GetGroupManager(prop._Repository);
                if(mgr != null)
                    mgr.ObjectValueChanged(prop, (ObjectID)e.OldValue);
            }
        }

        /// <summary>
        /// A property that holds no ObjectID is reported as not empty.
        /// </summary>
        public override Boolean IsEmpty(IPropertyBase prop)
		{
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
				return value.Value.IsNull();
			}
			return false;
		}

		/// <summary>
		/// Shows the referenced object's Name. An ID that resolves to no Object, or a property
		/// without an ObjectID, gives an empty string. The overload below ignores format and
		/// blankwhenzero.
		/// </summary>
		public override string _ToString(IPropertyBase prop)
		{
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
                Object obj = ((IObjectAccess)_Repository).TryGet<Object>(value.Value);
				if(obj != null)
                    return obj.Name;

				return "";
			}
			return "";
		}
		public override string _ToString(IPropertyBase prop, string format, Boolean blankwhenzero)
		{
			return _ToString(prop);
		}

		/// <summary>
		/// Steps from a reference to the object it names. The lookup follows the context: header
		/// only first, then the full object, and with neither flag set a warning plus a plain
		/// tryGet. When descendTest is absent or approves, a CollectPath traversal continues into
		/// the object at once; otherwise the ID is queued with AddRemaining. Invalid IDs and
		/// unresolved objects end the walk here, and the return value is always
		/// default(TReturnType).
		/// </summary>
		public override TReturnType _Traverse<TReturnType,TContextType,TP1,TP2>(TContextType context
														            , IPropertyBase prop
                                                                    , _TraverseObjectHandler<TContextType> objectHandler
                                                                    , _DescendTestHandler<TContextType> descendTest
                                                                    , _DescendTestField<TContextType> descendFieldTest
														            , _TraverseHandler<TReturnType,TContextType> handler
														            , TP1 P1
														            , TP2 P2)
		{
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
				if(value.Value.IsValid()) {

                    Object objValue;
                    if(context.TryGetHeader) {
                        objValue = _Repository.TryGetHeader<Object>(value.Value);
                    } else {
                        if(context.TryGet) {
                            objValue = ((IObjectAccess)_Repository).TryGet<Object>(value.Value);
                        } else {
                            Console.WriteLine("WARNING: (TraverseContext) TryGet or TryGetHeader not set !");
                            Console.WriteLine(Environment.StackTrace);
                            objValue = _Repository.tryGet<Object>(value.Value);                            
                        }
                    }

					if(objValue != null) {
						if(descendTest == null
							|| descendTest(context,prop._This,objValue)) {
                            if(context.CollectPath) {
								context.ContinueTraverse<TReturnType,TContextType,TP1,TP2>(objValue.ObjectID
																									,objectHandler
                                                                                                    ,descendTest
                                                                                                    ,descendFieldTest
																									,handler
																									,P1
																									,P2);
							} else {
								context.AddRemaining(value.Value);
							}
						}
					}
				}
			}
			return default(TReturnType);
		}

        /// <summary>
        /// Adds the referenced object to the context, then writes the context's reference string
        /// for the ID. Unlike _ExportView, this also runs when the ID is not valid.
        /// </summary>
        public override void _Export(IExportContext context, IPropertyBase prop)
        {
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
                context.AddObject(value);
                string strValue = context.GetReference(value.Value);
				context.Writer.WriteValue(strValue);
			}
        }
		
		public override void _ExportView(IExportContext context, IPropertyBase prop)
		{
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
				if(value.Value.IsValid()) {
                    context.AddObject(value);
                    string strValue = context.GetReference(value.Value);
					context.Writer.WriteValue(strValue);
				}
			}
		}

		/// <summary>
		/// Shared by all instances. A class-row call fills it and each following object-row call
		/// reads it, so a class row must come before the rows of its objects, and each new class
		/// row replaces the list.
		/// </summary>
		static List<Guid> _classFields = null;

		/// <summary>
		/// Works in two modes, chosen by what owns the property. For an ObjectType it writes the
		/// class path and a header of field names. For anything else it writes one row of values
		/// for the fields recorded by the last header.
		/// </summary>
		public override void _ExportCSV(ExportCSVContext context, IPropertyBase prop)
		{
			ObjectType obj = prop._This as ObjectType;
			if(obj != null) {
				context.Writer.WriteLine();
				context.Writer.Write(obj.FullPath());
				context.Writer.WriteLine(@";");
				// Eight system fields are left out of both the header and the rows: parent, ACL,
				// group, class, creation date, modification date, object flags and inactive.
				_classFields = new List<Guid>();
				foreach(ComplexField field in obj.AllFields) {
					if(!field.FieldID.Equals(Object._fieldID_Parent)) {
						if(!field.FieldID.Equals(Object._fieldID_ACL)) {
							if(!field.FieldID.Equals(Object._fieldID_Group)) {
								if(!field.FieldID.Equals(Object._fieldID_Class)) {
									if(!field.FieldID.Equals(Object._fieldID_CreationDate)) {
										if(!field.FieldID.Equals(Object._fieldID_ModificationDate)) {
											if(!field.FieldID.Equals(Object._fieldID_ObjectFlags)) {
                                                if(!field.FieldID.Equals(Object._fieldID_Inactive))
                                                {
                                                    _classFields.Add(field.FieldID);
                                                    context.Writer.Write(field.Name);
                                                    context.Writer.Write(";");
                                                }
											}
										}
									}
								}
							}
						}
					}
				}
				context.Writer.WriteLine();
			} else {
				// Before any header has been written, an object row writes nothing.
				if(_classFields != null) {
					foreach(Guid fieldID in _classFields) {
                        IPropertyBase val = prop._This[fieldID];
						IValueProperty<ObjectID> comp = val as IValueProperty<ObjectID>;
						// Reference fields are written as the target's Name, or ???? when the ID
						// resolves to no Object. Every other field uses its own type's CSV export,
						// in the same column order as the header.
						if(comp != null) {
                            Object sub = ((IObjectAccess)_Repository).TryGet<Object>(comp.Value);
							string s = "????";
							if(sub != null) {
								s = sub.Name;
							}
							context.Writer.Write(s);
							context.Writer.Write(";");
						} else {
							val.PropertyType._ExportCSV(context,prop._This[fieldID]);
						}
					}
				}
			}
		}

        /// <summary>
        /// Reads one XML node per call and always returns true. An Object element is left unread;
        /// the existing comment marks it as the stop point. A Field element goes to the base
        /// import, and any other element is skipped.
        /// </summary>
        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            while(context.Reader.NodeType == XmlNodeType.Comment) context.Reader.Read();
            switch(context.Reader.NodeType) {
				
            case XmlNodeType.Element:
                if(context.Reader.Name == "Object") {
                    // stop when we get to this element
                }
                else if(context.Reader.Name == "Field") {
                    base._Import(target, context);
                }
                else {
                    context.Reader.Read();
                }
                break;
                
            // The text holds a reference string. When the referenced object already exists the ID
            // is assigned now; otherwise the property is registered as an undefined reference for
            // that ID. Only the first property seen for an ID is stored in References.
            case XmlNodeType.Text:
				IValueProperty<ObjectID> prop = target as IValueProperty<ObjectID>;
				if(prop != null) {
                    string reference = context.Reader.Value;
                    ObjectID refObj = context.GetReference(reference, true);
                    if(refObj.IsValid()) {
                        IComplexProperty refProp = target._Repository.tryGetObject(refObj);
                        if(refProp != null) {
                            prop._Value = refObj;
                        } else {
                            context.AddUndefinedRef(refObj, prop);
                        }
						if(!context.References.ContainsKey(refObj)) {
							context.References.Add(refObj, prop);
						}
                    }
                }
                context.Reader.Read();
                break;

            default:
                context.Reader.Read();
                break;
            }

            return true;
        }

        /// <summary>
        /// Same node handling as _Import, but a text reference is never assigned: each valid ID is
        /// recorded as an undefined reference tied to detailHead.
        /// </summary>
        public override bool _RemoteImport( ImportContext context
                                          , Detail detailHead
                                          , Detail detail)
        {
            while(context.Reader.NodeType == XmlNodeType.Comment) context.Reader.Read();
            switch(context.Reader.NodeType)
            {
				
                case XmlNodeType.Element:
                    if(context.Reader.Name == "Object")
                    {
                        // stop when we get to this element
                    }
                    else if(context.Reader.Name == "Field")
                    {
                        base._RemoteImport(context, detailHead, detail);
                    }
                    else
                    {
                        context.Reader.Read();
                    }
                    break;
                
                case XmlNodeType.Text:
                    string reference = context.Reader.Value;
                    ObjectID refObj = context.GetReference(reference, true);
                    if(refObj.IsValid())
                    {
                        context.AddUndefinedRef(refObj, detailHead);
                    }
                    context.Reader.Read();
                    break;

                default:
                    context.Reader.Read();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the target holds no ObjectID or _ImportObjectID fails; otherwise the
        /// ID is assigned at once.
        /// </summary>
        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<ObjectID> prop = target as IValueProperty<ObjectID>;
            if(prop == null)
                return false;

            ObjectID refObj;
            if(!context._ImportObjectID(followers, prop, out refObj))
                return false;
            
            // this version assigns the objectid directly, because at this stage the probability
            // for forward references, as could be the case in traditional XML-based files, is
            // marginal.
            prop.Value = refObj;
            
            return true;
        }

        /// <summary>
        /// The ID returned by _CreateExtended for fieldDefinition is assigned as it comes, with no
        /// validity check.
        /// </summary>
        public override bool _ImportOAextended( IPropertyBase target
                                              , ImportOAContext context
                                              , object fieldDefinition
                                              , HashSet<ImportOAContext.ImportSymbol> followers)
        {
            IValueProperty<ObjectID> prop = target as IValueProperty<ObjectID>;
            if(prop == null)
                return false;
            
            prop.Value = context._CreateExtended(target, fieldDefinition, followers);
            return true;
        }
        
        /// <summary>
        /// Records the referenced ID as a child of myParent, without checking the ID first.
        /// </summary>
        public override void _Analyse(AnalyseContext context, IPropertyBase prop, AnalyseObject myParent)
        {
            IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
            if(value != null)
            {
                context.AddChild(value.Value, myParent);
            }
        }

        /// <summary>
        /// First-pass copy of a reference, decided by the referring object. Inside a Dictionary the
        /// target is deep-copied into the destination repository. In a grouped referrer, a target
        /// of the same group is copied through the context, a target whose Parent is the referrer
        /// is deep-copied, and any other target keeps its ID. An ungrouped referrer always keeps
        /// the ID. Example: object A in group G refers to B, also in G, so the property gets the ID
        /// from context.CreateCopy. Always returns null.
        /// </summary>
        IPropertyBase _Old_LocalCopy( LocalCopyContext context
                                    , IPropertyBase source
                                    , IRepository   dstRepository
                                    , IPropertyBase target)
        {
            IValueProperty<ObjectID> origin = source as IValueProperty<ObjectID>;
            IValueProperty<ObjectID> result = target as IValueProperty<ObjectID>;
            if(origin != null && result != null) {
                if(origin.Value.IsValid()) {
                    // The target is looked up in this type's repository, not in dstRepository; an
                    // ID that resolves to nothing leaves the destination property unchanged.
                    IRepository repo = this._Repository;
                    Object refInst = repo.tryGet<Object>(origin.Value);
                    if(refInst != null) {
                        ObjectID refId;
                        Object parentInst = source._This;
                        if(parentInst is Dictionary) {
                            // copy all referenced or embedded dictionary objects 
                            // instead of copying the actual reference
                            refId = context.DstRepository.Copy(refInst.ObjectID, context.NewACL, context.FullCopy, context.ExcludeCatalogID);
                        }
                        else if(parentInst.Group.IsValid()) {
                            if(refInst.Group == parentInst.Group) {
                                refId = context.CreateCopy(refInst.ObjectID, refInst.Class);
                            } else if(refInst.Parent == parentInst.ObjectID) {
                                Console.WriteLine("INFO: (ObjectType._LocalCopy) Child \"{0}\" is in new Group, but his Parent is the current Object \"{1}\"",refInst.Name,parentInst.Name);
                                refId = context.DstRepository.Copy(refInst.ObjectID, context.NewACL, context.FullCopy, context.ExcludeCatalogID);
                            } else {
                                refId = origin.Value;
                            }
                        } else {
                            refId = origin.Value;
                        }
						result.Value = refId;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Second pass: the ID is replaced by whatever ID the context maps it to through
        /// GetReferencePass2.
        /// </summary>
        IPropertyBase _New_LocalCopy_Pass2( LocalCopyContext context
                                          , IPropertyBase source
                                          , IRepository   dstRepository
                                          , IPropertyBase target)
        {
            IValueProperty<ObjectID> origin = source as IValueProperty<ObjectID>;
            IValueProperty<ObjectID> result = target as IValueProperty<ObjectID>;
            if(origin != null && result != null) {
                if(origin.Value.IsValid()) {
                    result.Value = context.GetReferencePass2(origin.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// The context's Pass2 flag picks between the two passes above.
        /// </summary>
        public override IPropertyBase _LocalCopy(LocalCopyContext context
                                               , IPropertyBase source
                                               , IRepository dstRepository
                                               , IPropertyBase target)
        {
            if(context.Pass2) {
                return _New_LocalCopy_Pass2(context, source, dstRepository, target);
            }
            return _Old_LocalCopy(context, source, dstRepository, target);
        }

        /// <summary>
        /// Follows the first-pass decision table, with the target looked up in
        /// context.SrcRepository. There are two differences: a Singleton target always keeps its
        /// ID, and a child of the referrer is copied through the context instead of deep-copied.
        /// The result is pushed as a ValueChanged onto the destination repository; invalid or
        /// unresolved IDs push nothing.
        /// </summary>
        public override void _RemoteCopy( RemoteCopyContext context
                                          , IPropertyBase source
                                          , Detail detailHead
                                          , Detail detail)
        {
            IValueProperty<ObjectID> origin = source as IValueProperty<ObjectID>;
            if(origin != null) {
                if(origin.Value.IsValid()) {
                    IRepository repo = context.SrcRepository;
                    Object refInst = repo.tryGet<Object>(origin.Value);
                    if(refInst != null) {
                        ObjectID refId;
                        Object parentInst = source._This;
                        if(parentInst.Group.IsValid() && !(parentInst is Dictionary)) {
                            if(refInst is Singleton) {
                                refId = origin.Value;
                            } else if(refInst.Group == parentInst.Group) {
                                refId = context.CreateCopy(refInst.ObjectID, refInst.Class);
                            } else if(refInst.Parent == parentInst.ObjectID) {
                                refId = context.CreateCopy(refInst.ObjectID, refInst.Class);
                            } else {
                                refId = origin.Value;
                            }
                        } else {
                            refId = origin.Value;
                        }

                        ((IPropertyBase)context.DstRepository).PushModification(new ValueChanged(detailHead, refId.ToByteArray()));
                    } 
                }
            }
        }

		/// <summary>
		/// Writes the ID's raw bytes, which _Deserialize reads back as exactly 16 bytes. A property
		/// without an ObjectID writes nothing.
		/// </summary>
		public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output) {
			IValueProperty<ObjectID> value = prop as IValueProperty<ObjectID>;
			if(value != null) {
				output.Write(value.Value.ToByteArray());
			}
		}

		public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target) {
			
				IValueProperty<ObjectID> value = target as IValueProperty<ObjectID>;
				if(value != null) {
					ObjectID objID = new ObjectID(input.ReadBytes(16));
					
					// Silent mode sets _Value directly and bypasses SetValue, so the context's
					// notify and push options are not applied.
					if(context.Silent) {
						value._Value = objID;
					} else {
						value.SetValue(objID, context.NotifyValueChanged, context.PushModification);
					}
				}
		}

        /// <summary>
        /// Writes a boolean and, when it is true, the group's member data. The flag is true only
        /// when the object's Group is its own ObjectID, the repository has a group manager, and
        /// that manager finds the group; every other case writes false. _DeserializeData reads this
        /// flag before the repeated class ID.
        /// </summary>
        private void _SerializeGroupData(SerializationContext context, Object objectValue, BinaryWriter output)
        {
            if(objectValue != null && objectValue.Group == objectValue.ObjectID)
            {
                IGroupManager mgr = GroupManager.GetGroupManager(objectValue._Repository);
                if(mgr != null)
                {
                    GroupInfo group = mgr.GetGroup(objectValue._GroupID, false);
                    if(group != null)
                    {
                        output.Write(true);
                        GroupMemberData gmdata = new GroupMemberData(group);
                        gmdata.Write(output);
                    }
                    else
                        output.Write(false);
                }
                else
                    output.Write(false);
            }
            else
                output.Write(false);
        }

        /// <summary>
        /// Layout shared by the three section writers: 16-byte ObjectID, 16-byte class ID, UInt16
        /// version 3, one section byte, the group flag with optional data, the class ID again, then
        /// the base type's fields. The section byte is 3 here, 1 for header and 2 for body, each
        /// ORed with bit 4 of the object's flags; with that bit set, the data byte here is 7. A
        /// null prop writes only ObjectID.Null's 16 bytes.
        /// </summary>
        public override void _SerializeData( SerializationContext context
                                                        , IComplexProperty prop
                                                        , BinaryWriter output)
        {
			if(prop != null) {
				Object obj = prop.ComplexValue as Object;
				output.Write(obj.ObjectID.ToByteArray(),0,16);
				output.Write(obj.Class.ToByteArray(),0,16);
				output.Write((UInt16)3);
                output.Write((byte)(3 | ((ushort)obj._Flags & 4)));

                _SerializeGroupData(context, obj, output);
                // for backward compatibility
                output.Write(obj.Class.ToByteArray(),0,16);
				base._SerializeData(context, prop, output);
			} else {
				output.Write(ObjectID.Null.ToByteArray(),0,16);
			}
        }
        
        public override void _SerializeHeader(SerializationContext context
                                                   , IComplexProperty prop
                                                   , BinaryWriter output)
        {
			if(prop != null) {
				Object obj = prop.ComplexValue as Object;
				output.Write(obj.ObjectID.ToByteArray(),0,16);
				output.Write(obj.Class.ToByteArray(),0,16);
				output.Write((UInt16)3);
				output.Write((byte)(1 | ((ushort)obj._Flags & 4)));

                _SerializeGroupData(context, obj, output);
                // for backward compatibility
                output.Write(obj.Class.ToByteArray(),0,16);
                base._SerializeHeader(context, prop, output);
            } else {
				output.Write(ObjectID.Null.ToByteArray(),0,16);
			}
		}

        public override void _SerializeBody( SerializationContext context
                                                  , IComplexProperty prop
                                                  , BinaryWriter output)
        {
			if(prop != null) {
				Object obj = prop.ComplexValue as Object;
				output.Write(obj.ObjectID.ToByteArray(),0,16);
				output.Write(obj.Class.ToByteArray(),0,16);
				output.Write((UInt16)3);
				// Section byte 2. The body record then writes only a false group flag, so group
				// data travels in data and header records alone.
				output.Write((byte)(2 | ((ushort)obj._Flags & 4)));

                // Body has no Group Data
                output.Write(false);
                // for backward compatibility
                output.Write(obj.Class.ToByteArray(),0,16);
                base._SerializeBody(context, prop, output);
			} else {
				output.Write(ObjectID.Null.ToByteArray(),0,16);
			}
        }

        /// <summary>
        /// Passes ignoreDuplicate false. With overwrite false and an existing object, a record
        /// without body data logs an error and returns null.
        /// </summary>
        public static IObjectProperty _DeserializeData( IRepository repository
                                                  , BinaryReader  input
                                                  , Boolean       overwrite)
        {
            return _DeserializeData(repository, input, overwrite, false);
        }

        /// <summary>
        /// Reads one record written by the serializers above; a first ID that is not valid ends the
        /// read with null. The record is applied when overwrite is set, when the object is new, or
        /// when the section byte marks body data. Otherwise the existing object is returned under
        /// ignoreDuplicate, or an error is logged and null returned.
        /// </summary>
        public static IObjectProperty _DeserializeData( IRepository repository
                                                  , BinaryReader  input
                                                  , Boolean       overwrite
                                                  , Boolean       ignoreDuplicate)
        {
            IObjectProperty theRoot = null;
			ObjectID objID = new ObjectID(input.ReadBytes(16));
			if(objID.IsValid()) {
				ObjectID classID = new ObjectID(input.ReadBytes(16));
				// Records written by this class carry version 3.
				UInt16 dataVersion = input.ReadUInt16();
                // pre-versioning code: Note: Never change the following BACKWARD COMPATIBILITY CODE!
                
                // The "UInt16 Dataversion" was "byte" in OldV3.1 and "byte" + "byte" in V3.1
                if(dataVersion <= 2)
                {
                    input.ReadUInt16();		// read old Version "nonsense" for older Version 
                }

				Object._ObjectFlags dataSectionModification = (Object._ObjectFlags)input.ReadByte();	// SectionModification

                // True only when the section byte's bits under mObjectPresent equal mBodyPresent
                // exactly.
                Boolean dataPresent = (dataSectionModification & Object._ObjectFlags.mObjectPresent) == Object._ObjectFlags.mBodyPresent;

                // Existence is checked in the base repository, not in the given one.
                Boolean preExisting = repository.BaseRepository.Contains(objID);
                if(overwrite || !preExisting || dataPresent)
                {
                    GroupMemberData gmdata;
                    Boolean isGroup = input.ReadBoolean();
                    if(isGroup)
                        gmdata = new GroupMemberData(input);
                    else
                        gmdata = null;
                        
                    // repeated class ID, kept for backward compatibility
                    ObjectID classIDAgain = new ObjectID(input.ReadBytes(16));

					// update header data
                    if (preExisting)
                    {
                        theRoot = repository.getObject(objID);
                        // Bits are only ORed in here, so the record can set the frozen and loading
                        // state of an existing object but never clear it.
                        theRoot.ObjectValue._Flags |= (Object._ObjectFlags)dataSectionModification & Object._ObjectFlags.mFrozen;
                        theRoot.HeaderLoading |= ((dataSectionModification & Object._ObjectFlags.mHeaderPresent) != 0);
                        theRoot.BodyLoading |= ((dataSectionModification & Object._ObjectFlags.mBodyPresent) != 0);

					}
                    else
                    {
                        Object._ObjectFlags flags = dataSectionModification & Object._ObjectFlags.mFrozen;
                        if ((dataSectionModification & Object._ObjectFlags.mHeaderPresent) != 0)
                            flags |= Object._ObjectFlags.mHeaderLoading;
                        if ((dataSectionModification & Object._ObjectFlags.mBodyPresent) != 0)
                            flags |= Object._ObjectFlags.mBodyLoading;

                        theRoot = repository.CreateLocal( classID
                                                       , objID
                                                       , false
                                                       , ComplexValue._CreateReason.New
                                                       , false
                                                       , flags
                                                       );
                        // A failed creation is logged, and the rest of the record is left unread.
                        if(theRoot == null) {
                            Log.Error(string.Format("Object not created ClassID:{0} ObjectID:{1}", classID, objID));
                            return null;
                        }                        
                    }
                    
                    // Captured before the fields are read and restored at the end, so reading the
                    // fields leaves the Modified state as it was.
                    Boolean modified = theRoot.Modified;

                    // The version from the record is passed to the field reader through the
                    // context.
                    ComplexType._DeserializeData(new DeserializationContext((int)dataVersion), input, theRoot);
                    
					// Present flags build up across records: reading a header after a body leaves
					// both set. The loading flags are cleared once the fields are read.
					theRoot.HeaderPresent = theRoot.HeaderPresent || (dataSectionModification & Object._ObjectFlags.mHeaderPresent) != 0;
                    theRoot.BodyPresent = theRoot.BodyPresent || (dataSectionModification & Object._ObjectFlags.mBodyPresent) != 0;
                    theRoot.HeaderLoading = false;
                    theRoot.BodyLoading = false;

                    // Frozen objects are not registered with the group manager. A record with
                    // group data registers the object as a group; others go through Register.
                    if((dataSectionModification & Object._ObjectFlags.mFrozen) == 0
                       && GroupManager.GetGroupManager(theRoot._Repository) != null)
                    {
                        if(gmdata != null) {
                            GroupManager.GetGroupManager(theRoot._Repository)
                                        .RegisterGroup(theRoot.ObjectValue, gmdata, false);
                        } else {
                            GroupManager.GetGroupManager(theRoot._Repository)
                                        .Register(theRoot.ObjectValue, false);
                        }
					}

                    // Only objects created by this call get _CallPostInitialize, after their
                    // fields are loaded.
                    if(!preExisting)
                    {
                        theRoot.ObjectValue._CallPostInitialize();
                    }
                    
                    theRoot.Modified = modified;
                }
                else
                {
                    if(ignoreDuplicate) {
                        theRoot = repository.getObject(objID);
                    } else {
                        Log.Error(string.Format("(ObjectType._DeserializeData) Object ID: {0} already exists!",objID));
                    }
                }
            }
            return theRoot;
        }

        /// <summary>
        /// This overload and the header and body readers below all pass overwrite true. Each record
        /// is therefore applied whether or not the object already exists, and the duplicate branch
        /// is never reached through them.
        /// </summary>
        public static IObjectProperty _DeserializeData( IRepository repository
                                                  , BinaryReader  input)
        {
            return ObjectType._DeserializeData( repository
                                                  , input
                                                  , true);
        }

        public static IObjectProperty _DeserializeHeader( IRepository repository
                                                  , BinaryReader  input)
        {
            return ObjectType._DeserializeData( repository
                                                  , input
                                                  , true);
        }

        public static IObjectProperty _DeserializeBody( IRepository repository
                                                  , BinaryReader  input)
        {
            return ObjectType._DeserializeData( repository
                                                  , input
                                                  , true);
        }

    }
}
