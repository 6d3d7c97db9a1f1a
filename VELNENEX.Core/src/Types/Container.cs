/*
 * Describes a container-valued type whose elements are all of one component type, named by the
 * ObjectID in ComponentType and resolved lazily from the repository. The class builds the concrete
 * generic property classes for that element type. It exports containers to XML in two shapes: a
 * general element list, or an attribute-only list of ComplexField definitions. It imports that XML
 * back, either by changing the local container directly or by pushing Modification records to a
 * repository. It also handles binary serialization, local and remote copies, analysis and
 * traversal, mostly by handing each element to that element's own type. When the import context
 * has both ExistingObject and ClearContainer set, existing elements are removed before new ones
 * are read.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using log4net;

using VELNENEX.Core;

namespace VELNENEX.Core.Types
{
    /// <summary>
    /// Container(Component, Element)
    /// </summary>
    public class Container : Type
    {
        /// <summary>
        /// Logger named after the declaring type. It records duplicate or invalid reference IDs
        /// during dictionary import, renamed fields, elements that stay null, and elements without
        /// a PropertyType.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region C O N S T R U C T O R
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        public Container(IComplexProperty parent) : base(parent) { }
        #endregion C O N S T R U C T O R

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool IsContainer()
        {
            // Returns a constant true, so callers can tell container types apart from other Type
            // descendants without casting.
            return true;
        }

        /// <summary>
        /// Container.
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public override bool IsEmpty(IPropertyBase prop)
        {
            // A property that does not implement IContainerBase counts as empty, just like a
            // container holding zero elements.
            IContainerBase container = prop as IContainerBase;
            return container == null || container.Count == 0;
        }

        /// <summary>
        /// este campo se inicializa dentro de la propiedad
        /// <see cref="_ComponentType"/>.
        /// </summary>
        private Type _m_ComponentType = null;
        /// <summary>
        /// Static, so every Container instance shares it. It is read and written only through the
        /// public _field_ComponentType property.
        /// </summary>
        internal static ComplexField _m_field_ComponentType = null;

        /// <summary>
        /// 
        /// </summary>
        public static ComplexField _field_ComponentType
        {
            get
            {
                return _m_field_ComponentType;
            }
            set
            {
                _m_field_ComponentType = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public readonly static Guid _fieldID_ComponentType = new Guid("0AC0AC0A-C0AC-F1ED-0109-000000000001");

        /// <summary>
        /// Data - Definition of the Elements of Container(/Array).
        /// </summary>
        public Type _ComponentType
        {
            get
            {
                // The repository lookup runs only while the cache is still null. After the first
                // success, later reads return the cached Type directly.
                if (_m_ComponentType == null)
                {
                    // ComponentType is the ObjectID stored in _prop_ComponentType. The repository
                    // object it names must hold a Type as its ComplexValue, or the cache stays
                    // null.
                    IComplexProperty prop = _Repository.getObject(ComponentType);
                    if (prop != null)
                    {
                        // Goes through the internal setter, so the cache is filled before the null
                        // check below.
                        _ComponentType = prop.ComplexValue as Type;
                    }
                    if (_m_ComponentType == null)
                    {
                        // Reached when the repository has no object for the ID or its value is not
                        // a Type. Every member that reads _ComponentType passes this exception on
                        // to its caller.
                        throw new Exception("_ComponentType in Array Definition not initialized.");
                    }
                }
                return _m_ComponentType;
            }
            internal set
            {
                _m_ComponentType = value;
            }
        }

        /// <summary>
        /// Backing field for the ObjectID property that names the component type. It is created on
        /// first access rather than in the constructor.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_ComponentType = null;
        /// <summary>
        /// 
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_ComponentType
        {
            get
            {
                if (_m_prop_ComponentType == null)
                {
                    // The base helper builds the property for the _fieldID_ComponentType GUID and
                    // writes it into the ref argument. The null check means this happens once per
                    // instance unless the setter later replaces it.
                    base._CreateProperty<IValueProperty<ObjectID>>(_fieldID_ComponentType, ref _m_prop_ComponentType);
                }
                return _m_prop_ComponentType;
            }
            set
            {
                _m_prop_ComponentType = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ObjectID ComponentType
        {
            get
            {
                // Reading or writing ComponentType touches _prop_ComponentType, so the first use
                // of either accessor creates the backing property.
                return _prop_ComponentType.Value;
            }
            set
            {
                _prop_ComponentType.Value = value;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public override System.Type _UnderlyingType
        {
            get
            {
                // The base value acts as a cache, and the generic type is built only while it is
                // still null.
                System.Type type = base._UnderlyingType;
                if (type == null)
                {
                    // Unlike _ComponentType, this goes through TryGet and does not fill the
                    // _m_ComponentType cache.
                    Type componentType = _Repository.TryGet<Type>(ComponentType);
                    // Every element is wrapped as IValueProperty of the component's value type.
                    // For example, an int value type gives IValueProperty<int>, and the next line
                    // makes ContainerValue<IValueProperty<int>>.
                    System.Type propType = typeof(IValueProperty<>).MakeGenericType(componentType._UnderlyingValueType);     // all Properties of Container are IValueProperty<XXX>
                    type = typeof(ContainerValue<>).MakeGenericType(propType);
                    // Stores the built type through the setter into the base, so the next read
                    // returns it without rebuilding.
                    _UnderlyingType = type;
                }
                return type;
            }
            set
            {
                base._UnderlyingType = value;
            }
        }

        /// <summary>
        /// Here the Descendant of Type must create the necessary WherePart of AnchorProperty{valueType}, MemberProperty{valueType}, etc.
        /// The Factory must provide all the necessary information.
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="parent"></param>
        /// <param name="parentIndexType"></param>
        /// <param name="parentIndex"></param>
        /// <returns></returns>
        public override IPropertyBase _DelegateCreateProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Creation goes back to the parent's repository, with this container type passed first
            // so the repository knows which Type is building the property.
            return parent._Repository._DirectPropertyCreation(this, valueType, parent, parentIndexType, parentIndex);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="valueType"></param>
        /// <param name="parent"></param>
        /// <param name="parentIndexType"></param>
        /// <param name="parentIndex"></param>
        /// <param name="prop"></param>
        public override void _DelegateCreateProperty<T>(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            // Generic variant of the same hand-off. It fills the caller's ref argument instead of
            // returning a value, and passes false as an extra flag.
            parent._Repository._DirectPropertyCreation<T>(this, false, valueType, parent, parentIndexType, parentIndex, ref prop);
        }

        /// <summary>
        /// Final step to create a Property.
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="parent"></param>
        /// <param name="parentIndexType"></param>
        /// <param name="parentIndex"></param>
        /// <param name="initExpression"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override IPropertyBase _CreateSourceProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // The generic arguments are the component's value type plus the parent's index type.
            // For example, an ObjectID component under an int-indexed parent gives
            // ContainerSourceProperty<ObjectID,int>.
            System.Type elementType = _ComponentType._UnderlyingValueType;

            IPropertyBase prop;
            // With no expression, a plain source property is built. With an expression, a target
            // property is built and gets the delegate as a fourth constructor argument. Argument
            // order must match those constructors, because Activator picks one by the runtime
            // argument list.
            if (expression == null)
            {
                System.Type propType = typeof(ContainerSourceProperty<,>).MakeGenericType(elementType, parentIndexType);
                prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex);
            }
            else
            {
                System.Type propType = typeof(ContainerTargetProperty<,>).MakeGenericType(elementType, parentIndexType);
                prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex, expression);
            }

            // Only containers of object references subscribe to removals, so the group manager
            // learns when an ObjectID leaves the container. The cast assumes the created property
            // implements IContainerBase.
            if (_ComponentType.IsObjectType())
            {
                IContainerBase container = prop as IContainerBase;
                container.ValueRemoved += new ValueRemoveEventHandler(ObjectValueRemoved);
            }

            return prop;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="parent"></param>
        /// <param name="parentIndexType"></param>
        /// <param name="parentIndex"></param>
        /// <param name="initExpression"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override IPropertyBase _CreateBabblingProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            // Same element-type rule as _CreateSourceProperty, with the babbling and gossip
            // property families in place of source and target.
            System.Type elementType = _ComponentType._UnderlyingValueType;

            IPropertyBase prop;
            // With no expression, a plain babbling property is built. With an expression, a gossip
            // property is built and gets the delegate as an extra constructor argument.
            if (expression == null)
            {
                System.Type propType = typeof(ContainerBabblingProperty<,>).MakeGenericType(elementType, parentIndexType);
                prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex);
            }
            else
            {
                System.Type propType = typeof(ContainerGossipProperty<,>).MakeGenericType(elementType, parentIndexType);
                prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex, expression);
            }

            // As for source properties, only object-typed components wire ObjectValueRemoved to
            // the new container's removal event.
            if (_ComponentType.IsObjectType())
            {
                IContainerBase container = prop as IContainerBase;
                container.ValueRemoved += new ValueRemoveEventHandler(ObjectValueRemoved);
            }

            return prop;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="parent"></param>
        /// <param name="parentIndexType"></param>
        /// <param name="parentIndex"></param>
        /// <returns></returns>
        public override IPropertyBase _CreateProxyProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // Proxy containers take only the container type, parent and index. Unlike source and
            // babbling properties, they never subscribe to ValueRemoved.
            System.Type elementType = _ComponentType._UnderlyingValueType;

            System.Type propType = typeof(ContainerProxyProperty<,>).MakeGenericType(elementType, parentIndexType);
            IPropertyBase prop = (IPropertyBase)Activator.CreateInstance(propType, this, parent, parentIndex);

            return prop;
        }

        private void ObjectValueRemoved(IContainerBase sender, ValueRemovedEventArgs e)
        {
            // The cast assumes RemovedValue is a boxed ObjectID. That holds because this handler
            // is attached only when the component type is an object type.
            ObjectID removedValue = (ObjectID)e.RemovedValue;

            // A null sender, an invalid ID, or a repository without a group manager ends the
            // notification silently.
            if (sender != null && removedValue.IsValid())
            {
                IGroupManager groupMgr = GroupManager.GetGroupManager(sender._Repository);
                if (groupMgr != null)
                {
                    groupMgr.ObjectValueRemoved(sender, removedValue);
                }
            }
        }

        /// <summary>
        /// Writes a Container element with a Count attribute and one Element child for each
        /// non-null slot. Each element's own type writes that element's content.
        /// </summary>
        private void _ExportNormal(IExportContext context, IPropertyBase prop)
        {
            IContainerBase container = prop as IContainerBase;
            int Count = container.Count;
            context.Writer.WriteStartElement("Container");
            context.Writer.WriteAttributeString("Count", Count.ToString());

            // idx is the position the importer will assume next. When null slots are skipped, an
            // Index attribute is written. For example, with slots 0, null, 2, slot 0 gets no
            // Index, slot 2 finds idx 1 and writes Index="2", then idx becomes 3.
            int idx = 0;
            for (int I = 0; I < Count; I++)
            {
                IPropertyBase element = container.Property(I);
                if (element != null)
                {
                    context.Writer.WriteStartElement("Element");
                    // The Type attribute is written only when an element's type differs from the
                    // component type. The importer falls back to ComponentType when the attribute
                    // is missing.
                    if (element.PropertyType.ObjectID != _ComponentType.ObjectID)
                    {
                        context.Writer.WriteAttributeString("Type", context.GetReference(element.PropertyType.ObjectID));
                    }
                    if (idx != I)
                    {
                        idx = I;
                        context.Writer.WriteAttributeString("Index", idx.ToString());
                    }
                    // Each element's own PropertyType exports it, so elements of a subtype keep
                    // their own format inside the container.
                    element.PropertyType._Export(context, element);
                    context.Writer.WriteEndElement();
                    idx++;
                }
            }
            context.Writer.WriteEndElement();
        }

        /// <summary>
        /// Field-definition containers are written as attribute-only ComplexField elements with no
        /// child content. The importer rebuilds each field from these attributes.
        /// </summary>
        private void _ExportComplexField(IExportContext context, IContainerValueProperty<ComplexField> container)
        {
            int Count = container.Count;
            context.Writer.WriteStartElement("Container");
            context.Writer.WriteAttributeString("Count", Count.ToString());

            int idx = 0;
            Type type = _ComponentType;
            for (int I = 0; I < Count; I++)
            {
                IValueProperty<ComplexField> field = container.Property(I) as IValueProperty<ComplexField>;
                if (field != null)
                {
                    context.Writer.WriteStartElement("ComplexField");
                    if (idx != I)
                    {
                        idx = I;
                        context.Writer.WriteAttributeString("Index", idx.ToString());
                    }
                    // Name, the field GUID and a reference to the data type are always written.
                    // The data-type property is also passed to AddObject on the context.
                    context.Writer.WriteAttributeString("Name", field.Value.Name);
                    context.Writer.WriteAttributeString("ID", field.Value._FieldID.ToString());
                    context.Writer.WriteAttributeString("Type", context.GetReference(field.Value.DataType));
                    context.AddObject(field.Value._prop_DataType);
                    // Expression and Initialize are written only when non-empty. On import, a
                    // missing attribute leaves the existing field value untouched.
                    if (field.Value.Expression != null && 0 < field.Value.Expression.Length)
                    {
                        context.Writer.WriteAttributeString("Expression", field.Value.Expression);
                    }
                    if (field.Value.Init != null && 0 < field.Value.Init.Length)
                    {
                        context.Writer.WriteAttributeString("Initialize", field.Value.Init);
                    }
                    context.Writer.WriteEndElement();
                    idx++;
                }
            }
            context.Writer.WriteEndElement();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        public override void _Export(IExportContext context, IPropertyBase prop)
        {
            // Containers whose elements are ComplexField values use the attribute-only format. All
            // other containers use the general element format.
            IContainerValueProperty<ComplexField> container = prop as IContainerValueProperty<ComplexField>;
            if (container != null)
            {
                _ExportComplexField(context, container);
            }
            else
            {
                _ExportNormal(context, prop);
            }
        }

        /// <summary>
        /// This function is called, if the Container used in another object as attribute-field could be a candidate for external references! 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        public override void _ExportExternalReferences(IExportContext context, IPropertyBase prop)
        {
            {
                // Field-definition containers are written in full here as well, after which the
                // method returns.
                IContainerValueProperty<ComplexField> container = prop as IContainerValueProperty<ComplexField>;
                if (container != null)
                {
                    _ExportComplexField(context, container);
                    return;
                }
            }
            {
                // A property that is not a container writes nothing at all.
                IContainerBase container = prop as IContainerBase;
                if (container == null)
                {
                    return;
                }

                int Count = container.Count;
                // Unlike _ExportNormal, this writes no Count and no Index attributes. Only
                // ObjectID elements that the context marks as external are written, each as an
                // Element whose text is the reference string.
                context.Writer.WriteStartElement("Container");

                for (int I = 0; I < Count; I++)
                {
                    IValueProperty<ObjectID> element = container.Property(I) as IValueProperty<ObjectID>;
                    if (element != null && context.IsExternalReference(element))
                    {
                        context.Writer.WriteStartElement("Element");
                        if (element.PropertyType.ObjectID != _ComponentType.ObjectID)
                        {
                            context.Writer.WriteAttributeString("Type", context.GetReference(element.PropertyType.ObjectID));
                        }
                        string txt = context.GetReference(element.Value);
                        context.Writer.WriteValue(txt);
                        context.Writer.WriteEndElement();
                    }
                }
                context.Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Differs from _ExportNormal in two ways: no Count attribute is written, and element
        /// content is produced by the component type's _ExportView instead of each element's own
        /// type's _Export.
        /// </summary>
        private void _ExportViewNormal(IExportContext context, IPropertyBase prop)
        {
            IContainerBase container = prop as IContainerBase;
            int Count = container.Count;
            context.Writer.WriteStartElement("Container");

            int idx = 0;
            for (int I = 0; I < Count; I++)
            {
                IPropertyBase element = container.Property(I);
                if (element != null)
                {
                    context.Writer.WriteStartElement("Element");
                    // As in the normal export, a Type attribute marks elements whose type differs
                    // from the component type. Index marks positions after skipped null slots.
                    if (element.PropertyType.ObjectID != _ComponentType.ObjectID)
                    {
                        context.Writer.WriteAttributeString("Type", context.GetReference(element.PropertyType.ObjectID));
                    }
                    if (idx != I)
                    {
                        idx = I;
                        context.Writer.WriteAttributeString("Index", idx.ToString());
                    }
                    _ComponentType._ExportView(context, element);
                    context.Writer.WriteEndElement();
                    idx++;
                }
            }
            context.Writer.WriteEndElement();
        }

        /// <summary>
        /// Matches _ExportComplexField attribute for attribute, except that the Container element
        /// carries no Count.
        /// </summary>
        private void _ExportViewComplexField(IExportContext context, IContainerValueProperty<ComplexField> container)
        {
            int Count = container.Count;
            context.Writer.WriteStartElement("Container");

            int idx = 0;
            Type type = _ComponentType;
            for (int I = 0; I < Count; I++)
            {
                IValueProperty<ComplexField> field = container.Property(I) as IValueProperty<ComplexField>;
                if (field != null)
                {
                    context.Writer.WriteStartElement("ComplexField");
                    if (idx != I)
                    {
                        idx = I;
                        context.Writer.WriteAttributeString("Index", idx.ToString());
                    }
                    context.Writer.WriteAttributeString("Name", field.Value.Name);
                    context.Writer.WriteAttributeString("ID", field.Value._FieldID.ToString());
                    context.Writer.WriteAttributeString("Type", context.GetReference(field.Value.DataType));
                    // Registers the field's data-type property with the context, just as the
                    // non-view field export does.
                    context.AddObject(field.Value._prop_DataType);
                    if (field.Value.Expression != null && 0 < field.Value.Expression.Length)
                    {
                        context.Writer.WriteAttributeString("Expression", field.Value.Expression);
                    }
                    if (field.Value.Init != null && 0 < field.Value.Init.Length)
                    {
                        context.Writer.WriteAttributeString("Initialize", field.Value.Init);
                    }
                    context.Writer.WriteEndElement();
                    idx++;
                }
            }
            context.Writer.WriteEndElement();
        }

        /// <summary>
        /// Depending on the objects <c>IsView</c>,
        /// <c>_AggregationType</c> and <c>Value</c>,
        /// <c>_ExportView</c> includes a subtree or just a single property 
        /// in the generated XML representation.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        public override void _ExportView(IExportContext context, IPropertyBase prop)
        {
            // Chooses between the field-definition view and the general element view, using the
            // same test as _Export.
            IContainerValueProperty<ComplexField> container = prop as IContainerValueProperty<ComplexField>;
            if (container != null)
            {
                _ExportViewComplexField(context, container);
            }
            else
            {
                _ExportViewNormal(context, prop);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        public override void _ExportCSV(ExportCSVContext context, IPropertyBase prop)
        {
            // Non-container properties write nothing to the CSV.
            IContainerBase container = prop as IContainerBase;
            if (container == null)
            {
                return;
            }

            // Only the element count and a semicolon separator are written, never the element
            // values. For example, three elements give "3;".
            context.Writer.Write(container.Count.ToString());
            context.Writer.Write(";");
        }

        private bool _Import_Element(ImportContext context, IContainerBase container, int I)
        {
            bool created = false;

            // Without a Type attribute the element takes the component type. With one, the
            // reference text is resolved through the context.
            string txt = context.Reader.GetAttribute("Type");
            ObjectID typeID;
            if (txt != null)
            {
                typeID = context.GetReference(txt, false);
            }
            else
            {
                typeID = ComponentType;
            }

            if (!context.Reader.IsEmptyElement)
            {
                // Moves past the start tag so the element type's _Import begins at the element
                // content.
                context.Reader.Read();
                IPropertyBase prop;
                if (container != null)
                {
                    container.Extend(typeID);
                    prop = container.Property(I);
                    created = true;
                }
                else
                {
                    // Without a container, the content is still parsed into a null target so that
                    // the reader moves past it.
                    prop = null;
                }

                Type type;
                if (typeID.IsValid())
                {
                    // When the ID is valid, the type is looked up in the container's repository,
                    // or in the context's repository when there is no container.
                    type = (container != null ? container._Repository : context.Repository).TryGet<Type>(typeID);
                }
                else
                {
                    // An invalid type ID falls back to the resolved component type.
                    type = _ComponentType;
                }
                type._Import(prop, context);

                // A well-formed element leaves the reader on </Element>, which is consumed here.
                // Otherwise an error is reported and the reader is left where it stands.
                if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Element")
                {
                    context.Reader.Read();
                }
                else
                {
                    context.Error("_Import_Element : </Element> omitted.");
                }
            }
            else
            {
                // An empty <Element/> still appends a default element and reports the creation, so
                // the caller advances its index.
                if (container != null)
                {
                    container.Extend(typeID);
                    created = true;
                }
                // Consumes the empty tag whether or not a container exists.
                context.Reader.Read();
            }

            return created;
        }

        /// <summary>
        /// Reads one Element of a reference set. Its text content is a reference to an object, and
        /// it is appended only when that ObjectID is not already in the container, so duplicates in
        /// the XML collapse to one entry.
        /// </summary>
        private void _Import_Dictionary_Element(ImportContext context, IContainerBase container)
        {
            string txt = context.Reader.GetAttribute("Type");
            ObjectID typeID;
            if (txt != null)
            {
                typeID = context.GetReference(txt, false);
            }
            else
            {
                typeID = ComponentType;
            }

            if (!context.Reader.IsEmptyElement)
            {
                context.Reader.Read();
                // Comment nodes between the start tag and the reference text are skipped.
                while (context.Reader.NodeType == XmlNodeType.Comment)
                {
                    context.Reader.Read();
                }

                if (context.Reader.NodeType == XmlNodeType.Text)
                {
                    if (container != null)
                    {
                        txt = context.Reader.Value;
                        ObjectID OID = context.GetReference(txt, false);

                        if (OID.IsValid())
                        {
                            // Only _Import_Dictionary calls this method, after _Import has checked
                            // that the target is an IContainerProperty<ObjectID>.
                            IContainerProperty<ObjectID> containerP = container as IContainerProperty<ObjectID>;

                            bool found = false;
                            // Linear scan for the ID, so importing n references costs on the order
                            // of n squared comparisons.
                            foreach (ObjectID elem in containerP)
                            {
                                if (OID.Equals(elem))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                container.Extend(typeID);
                                // The new element is always the last one, at index Count - 1.
                                IPropertyBase element = container.Property(container.Count - 1);

                                //Here we create a Propterty including ObjectReference
                                IValueProperty<ObjectID> references = element as IValueProperty<ObjectID>;
                                if (references != null)
                                {
                                    // If the referenced object already exists, the value is set
                                    // directly. Otherwise the property is registered with the
                                    // context as an undefined reference.
                                    IComplexProperty name = references._Repository.TryGetObject(OID);
                                    if (name != null)
                                    {
                                        references._Value = OID;
                                    }
                                    else
                                    {
                                        context.AddUndefinedRef(OID, references);
                                    }

                                    // The References map keeps only the first property seen for
                                    // each ID. Later properties with the same ID are not added.
                                    if (!context.References.ContainsKey(OID))
                                    {
                                        context.References.Add(OID, references);
                                    }
                                }
                            }
                            else
                            {
                                // Builds a log label of the form ComplexTypeName[ObjectName], or
                                // leaves "???" when the object cannot be found in this type's
                                // repository.
                                string objectName = "???";
                                IObjectProperty obj = _Repository.TryGetObject(OID);
                                if (obj != null)
                                {
                                    objectName = obj.ObjectValue._ComplexType.Name + "[" + obj.ObjectValue.Name + "]";
                                }
                                Log.WarnFormat("ID {0}({1}) already in container {2}:{3}", OID.ToString(), objectName,
                                    container._This.ObjectID, container._This.FullPath());
                            }
                        }
                        else
                        {
                            // An invalid reference is logged and not appended.
                            Log.WarnFormat("invalid ID {0} in XML, container {1}:{2}", OID.ToString(), container._This.ObjectID, container._This.FullPath());
                        }
                    }
                    // Consumes the text node. This happens even when there is no container, so the
                    // end-tag check below still finds </Element>.
                    context.Reader.Read();
                }

                if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Element")
                {
                    context.Reader.Read();
                }
                else
                {
                    context.Error("_Import_Dictionary_Element : </Element> omitted.");
                }
            }
            else
            {
                // An empty Element in a reference set adds nothing.
                context.Reader.Read();
            }
        }

        /// <summary>
        /// Reads one ComplexField definition. It returns true only when a new field was appended. A
        /// field matched by GUID to an existing one returns false, so the caller's index does not
        /// move.
        /// </summary>
        private bool _Import_ComplexField(ImportContext context, IContainerBase container, int I)
        {
            if (container == null)
            {
                return false;
            }

            // ID and Name are both required, and the ID must parse as a GUID. Each failure reports
            // an error and returns false.
            string txt = context.Reader.GetAttribute("ID");
            if (string.IsNullOrEmpty(txt))
            {
                context.Error("Import_ComplexField: Empty GUID");
                return false;
            }

            string name = context.Reader.GetAttribute("Name");
            if (string.IsNullOrEmpty(name))
            {
                context.Error("Import_ComplexField: Empty Name");
                return false;
            }

            Guid fieldID;
            if (!Guid.TryParse(txt, out fieldID))
            {
                context.Error(string.Format("Import_ComplexField: Error in GUID:{0}", txt));
                return false;
            }

            txt = context.Reader.GetAttribute("Type");
            // The Type attribute is resolved to an ObjectID up front. It is used only when a new
            // field is created.
            ObjectID typeID = context.GetReference(txt, false);

            string expression = context.Reader.GetAttribute("Expression");
            string init = context.Reader.GetAttribute("Initialize");

            ComplexField field = null;

            bool found = false;
            // Existing fields are matched by GUID, not by name. A matching GUID with a different
            // name is taken as a rename and updated in place. The field variable stays null in
            // that case, so the existing field's type, expression and init are left untouched.
            foreach (ComplexField compField in container)
            {
                if (compField != null)
                {
                    if (compField._prop_FieldID.Value.Equals(fieldID))
                    {
                        found = true;
                        if (compField.Name.Equals(name))
                        {
                            break;
                        }
                        else
                        {
                            Log.Info("Field renamed:" + compField.Name + " -> " + name);
                            compField.Name = name;                                  // field renamed
                            break;
                        }
                    }
                }
            }
            if (!found)
            {
                // Two GUIDs, the expression-text and result fields of ExpressionValue, get their
                // own field classes. Every other GUID gets the standard ComplexField type.
                if (fieldID == VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Expression)
                {
                    container.Extend(ExpressionTextField._ClassID);
                }
                else if (fieldID == VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Result)
                {
                    container.Extend(ExpressionResultField._ClassID);
                }
                else
                {
                    container.Extend(Standard.ComplexFieldTypeID);
                }

                IValueProperty<ComplexField> fieldProp = container.Property(I) as IValueProperty<ComplexField>;
                if (fieldProp != null)
                {
                    field = fieldProp.Value;
                }
            }

            if (field != null)
            {
                // The new field takes the GUID and name from the attributes. Expression and init
                // are copied only when present.
                field._prop_FieldID._Value = fieldID;
                field.Name = name;

                if (!string.IsNullOrEmpty(expression))
                {
                    field._prop_Expression._Value = expression;
                }
                if (!string.IsNullOrEmpty(init))
                {
                    field._prop_Init._Value = init;
                }

                // The data type is looked up in the container's repository. A type that does not
                // exist yet is deferred through AddUndefinedRef instead of being assigned.
                IComplexProperty type = container._Repository.TryGetObject(typeID);
                if (type == null)
                {
                    context.AddUndefinedRef(typeID, field._prop_DataType);
                }
                else
                {
                    field.DataType = typeID;
                }
                // Only the first property seen for a given type ID is recorded in References.
                if (!context.References.ContainsKey(typeID))
                {
                    context.References.Add(typeID, field._prop_DataType);
                }
            }

            // Consumes the ComplexField tag. The tag carries no content, so no end tag is
            // expected.
            context.Reader.Read();
            return field != null;
        }

        /// <summary>
        /// Container
        /// or
        /// Dictionary
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            // A target implementing IContainerProperty<ObjectID> is imported as a set of unique
            // references. All other targets are imported as a positional list.
            IContainerProperty<ObjectID> dikt = target as IContainerProperty<ObjectID>;
            if (dikt != null)
            {
                return _Import_Dictionary(target, context);
            }
            else
            {
                return _Import_Container(target, context);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool _Import_Container(IPropertyBase target, ImportContext context)
        {
            // The container may be null when the target is not an IContainerBase. The element
            // readers then only advance the reader and create nothing.
            IContainerBase container = target as IContainerBase;

            if (context.Reader.NodeType == XmlNodeType.Element && context.Reader.Name == "Container")
            {
                if (!context.Reader.IsEmptyElement)
                {
                    int I = 0;

                    if (container != null && 0 < container.Count)
                    {
                        I = container.Count;

                        if (context.ClearContainer && context.ExistingObject)
                        {
                            while (0 < I)
                            {
                                I--;
                                container.Remove(I);
                            }
                        }
                    }

                    bool End = false;

                    context.Reader.Read();
                    // Element and ComplexField children are imported and comments are skipped. Any
                    // other element name ends the loop with the reader still on it, so the
                    // </Container> check below then reports an error.
                    while (!End && (context.Reader.NodeType == XmlNodeType.Element || context.Reader.NodeType == XmlNodeType.Comment))
                    {
                        if (context.Reader.NodeType == XmlNodeType.Element)
                        {
                            bool b = false;
                            if (context.Reader.Name == "Element")
                            {
                                b = _Import_Element(context, container, I);
                            }
                            else if (context.Reader.Name == "ComplexField")
                            {
                                b = _Import_ComplexField(context, container, I);
                            }
                            else
                            {
                                End = true;
                            }
                            if (b)
                            {
                                I++;
                            }
                        }
                        else
                        {
                            context.Reader.Read();
                        }
                    }

                    if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Container")
                    {
                        context.Reader.Read();
                    }
                    else
                    {
                        context.Error("_Import_Container : </Container> omitted.");
                    }
                }
                else
                {
                    context.Reader.Read();
                }
            }
            else if (context.Reader.NodeType != XmlNodeType.EndElement)
            {
                context.Error("<Container> required.");
                context.Reader.Read();
            }
 
            // The result reports whether the reader has reached the end of the input, not whether
            // the import succeeded.
            return context.Reader.EOF;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool _Import_Dictionary(IPropertyBase target, ImportContext context)
        {
            // Unlike positional import, a reference set is never cleared. Existing entries stay,
            // and incoming duplicates are skipped one element at a time.
            IContainerBase container = target as IContainerBase;

            if (context.Reader.NodeType == XmlNodeType.Element && context.Reader.Name == "Container")
            {
                if (!context.Reader.IsEmptyElement)
                {
                    bool End = false;

                    context.Reader.Read();
                    // Only Element children are accepted here. A ComplexField or any other element
                    // name ends the loop.
                    while (!End && (context.Reader.NodeType == XmlNodeType.Element || context.Reader.NodeType == XmlNodeType.Comment))
                    {
                        if (context.Reader.NodeType == XmlNodeType.Element)
                        {
                            if (context.Reader.Name == "Element")
                            {
                                _Import_Dictionary_Element(context, container);
                            }
                            else
                            {
                                End = true;
                            }
                        }
                        else
                        {
                            context.Reader.Read();
                        }
                    }

                    if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Container")
                    {
                        context.Reader.Read();
                    }
                    else
                    {
                        context.Error("_Import_Dictionary : </Container> omitted.");
                    }
                }
                else
                {
                    context.Reader.Read();
                }
            }
            else if (context.Reader.NodeType != XmlNodeType.EndElement)
            {
                context.Error("<Container> required.");
                context.Reader.Read();
            }
            return context.Reader.EOF;
        }

        private void _RemoteImport_Element(ImportContext context, int I, Modification.Detail detailHead, Modification.Detail detail)
        {
            string typeIDtxt = context.Reader.GetAttribute("Type");

            ObjectID typeID;
            if (typeIDtxt != null)
            {
                typeID = context.GetReference(typeIDtxt, false);
            }
            else
            {
                typeID = ComponentType;
            }

            if (!context.Reader.IsEmptyElement)
            {
                context.Reader.Read();

                Type type;
                if (typeID.IsValid())
                {
                    // The type is resolved in the context's repository, not in this type's
                    // repository.
                    type = context.Repository.TryGet<Type>(typeID);
                }
                else
                {
                    type = _ComponentType;
                }

                context.Repository.PushModification(new Modification.Extend(detailHead, type.ObjectID));
                Modification.IndexDetail detailNode = new Modification.IndexDetail(I);
                // detail.Link is pointed at this index only while the element type imports. It is
                // reset afterwards so the next element starts from a clean chain.
                detail.Link = detailNode;
                type._RemoteImport(context, detailHead, detailNode);
                detail.Link = null;

                if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Element")
                {
                    context.Reader.Read();
                }
                else
                {
                    context.Error("_RemoteImport_Element : </Element> omitted.");
                }
            }
            else
            {
                // An empty element still pushes an Extend, using the raw typeID instead of a
                // looked-up type.
                context.Repository.PushModification(new Modification.Extend(detailHead, typeID));
                context.Reader.Read();
            }
        }

        /// <summary>
        /// Describes one field definition as modifications: an Extend with the standard
        /// ComplexField type, then ValueChanged records for FieldID, Name, DataType and, when
        /// present, Expression and Init. Each record is addressed by swapping the FieldDetail
        /// linked under IndexDetail I. Unlike the local import, the expression field GUIDs are not
        /// given their own classes here.
        /// </summary>
        private void _RemoteImport_ComplexField(ImportContext context, int I, Modification.Detail detailHead, Modification.Detail detail)
        {
            Guid fieldID;
            string name;
            ObjectID typeID;

            string fieldIDtxt = context.Reader.GetAttribute("ID");
            if (fieldIDtxt != null)
            {
                // A missing ID gives Guid.Empty. The Guid constructor throws FormatException on
                // malformed text, where the local import uses TryParse and reports an error
                // instead.
                fieldID = new Guid(fieldIDtxt);
            }
            else
            {
                fieldID = Guid.Empty;
            }
            name = context.Reader.GetAttribute("Name");
            fieldIDtxt = context.Reader.GetAttribute("Type");
            typeID = context.GetReference(fieldIDtxt, false);

            string expression = context.Reader.GetAttribute("Expression");
            string init = context.Reader.GetAttribute("Initialize");

            try
            {
                context.Repository.PushModification(new Modification.Extend(detailHead, Standard.ComplexFieldTypeID));

                Modification.IndexDetail detailContainer = new Modification.IndexDetail(I);
                detail.Link = detailContainer;

                Modification.FieldDetail detailData = new Modification.FieldDetail(ComplexField._fieldID_FieldID);
                detailContainer.Link = detailData;
                // The GUID is sent as its 16-byte ToByteArray form. Strings are encoded with
                // String._StringToByteArray.
                context.Repository.PushModification(new Modification.ValueChanged(detailHead, fieldID.ToByteArray()));

                detailData = new Modification.FieldDetail(ComplexField._fieldID_Name);
                detailContainer.Link = detailData;
                context.Repository.PushModification(new Modification.ValueChanged(detailHead, VELNENEX.Core.Types.String._StringToByteArray(name)));

                detailData = new Modification.FieldDetail(ComplexField._fieldID_DataType);
                detailContainer.Link = detailData;
                context.Repository.PushModification(new Modification.ValueChanged(detailHead, typeID.ToByteArray()));

                if (!string.IsNullOrEmpty(expression))
                {
                    detailData = new Modification.FieldDetail(ComplexField._fieldID_Expression);
                    detailContainer.Link = detailData;
                    context.Repository.PushModification(new Modification.ValueChanged(detailHead, VELNENEX.Core.Types.String._StringToByteArray(expression)));
                }
                if (!string.IsNullOrEmpty(init))
                {
                    detailData = new Modification.FieldDetail(ComplexField._fieldID_Init);
                    detailContainer.Link = detailData;
                    context.Repository.PushModification(new Modification.ValueChanged(detailHead, VELNENEX.Core.Types.String._StringToByteArray(init)));
                }
            }
            finally
            {
                // Runs even when a push throws, so the field always enters the new-names list and
                // detail.Link is always cleared.
                context._AddToFieldsListNew(fieldID, name);
                detail.Link = null;
            }
            context.Reader.Read();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="detailHead"></param>
        /// <param name="detail"></param>
        /// <returns></returns>
        public override bool _RemoteImport(ImportContext context, Modification.Detail detailHead, Modification.Detail detail)
        {
            if (context.Reader.NodeType == XmlNodeType.Element && context.Reader.Name == "Container")
            {
                if (!context.Reader.IsEmptyElement)
                {
                    bool convertNames = false;
                    // With an existing object and the clear flag set, the old field names are
                    // recorded and the local container is emptied before reading. convertNames
                    // then triggers the name-difference report after the loop.
                    if (context.ExistingObject && context.ClearContainer)
                    {
                        convertNames = true;
                        _CheckFieldIDFields(context, detailHead);
                        _ClearRemoteContainer(detailHead);
                    }

                    context.Reader.Read();

                    int I = 0;
                    bool End = false;
                    while (!End && (context.Reader.NodeType == XmlNodeType.Element || context.Reader.NodeType == XmlNodeType.Comment))
                    {
                        if (context.Reader.NodeType == XmlNodeType.Element)
                        {
                            if (context.Reader.Name == "Element")
                            {
                                _RemoteImport_Element(context, I, detailHead, detail);
                            }
                            else if (context.Reader.Name == "ComplexField")
                            {
                                _RemoteImport_ComplexField(context, I, detailHead, detail);
                            }
                            else
                            {
                                End = true;
                            }
                            I++;
                        }
                        else
                        {
                            context.Reader.Read();
                        }
                    }

                    if (convertNames)
                    {
                        context._ShowNamesListDiff();
                    }

                    if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Container")
                    {
                        context.Reader.Read();
                    }
                    else
                    {
                        context.Error("</Container> omitted.");
                    }
                }
                else // empty Container, but maybe Attributes
                {
                    // An empty Container with the clear flag still empties the existing container,
                    // but no old names are recorded and no difference is reported.
                    if (context.ExistingObject && context.ClearContainer)
                    {
                        _ClearRemoteContainer(detailHead);
                    }
                    context.Reader.Read();
                }
            }
            else if (context.Reader.NodeType != XmlNodeType.EndElement)
            {
                context.Error("<Container> required.");
                context.Reader.Read();
            }

            return context.Reader.EOF;
        }

        /// <summary>
        /// Needs detailHead to be an ObjectDetail whose Link is a FieldDetail. It finds that
        /// object's field in this type's repository and removes every element from the end down,
        /// then synchronizes.
        /// </summary>
        private void _ClearRemoteContainer(Modification.Detail detailHead)
        {
            Modification.ObjectDetail objectDetail = detailHead as Modification.ObjectDetail;
            if (objectDetail == null)
            {
                return;
            }

            Modification.FieldDetail fieldDetail = objectDetail.Link as Modification.FieldDetail;
            if (fieldDetail == null)
            {
                return;
            }

            IContainerBase container = _Repository.TryGetObject(objectDetail.ObjectID)?.ObjectValue._Property[fieldDetail.FieldID] as IContainerBase;
            if (container != null && 0 < container.Count)
            {
                int I = container.Count;
                while (0 < I)
                {
                    I--;
                    container.Remove(I);
                }
                // Synchronizes the owning property once, after all removals.
                container._This._Synchronize();
            }
        }

        /// <summary>
        /// Acts only when the target field is ComplexType's Fields list. It resets the context's
        /// names list and records each existing field's GUID and name as the old list, for
        /// _ShowNamesListDiff to compare with the fields imported afterwards.
        /// </summary>
        private bool _CheckFieldIDFields(ImportContext context, Modification.Detail detailHead)
        {
            Modification.ObjectDetail objectDetail = detailHead as Modification.ObjectDetail;
            Modification.FieldDetail fieldDetail = objectDetail?.Link as Modification.FieldDetail;
            if (fieldDetail == null)
            {
                return false;
            }

            if (!fieldDetail.FieldID.Equals(ComplexType._fieldID_Fields))
            {
                return false;
            }

            IContainerBase container = _Repository.TryGetObject(objectDetail.ObjectID)?.ObjectValue._Property[fieldDetail.FieldID] as IContainerBase;
            if (container == null)
            {
                return false;
            }

            context._ResetNamesList();

            foreach (var val in container)
            {
                ComplexField field = val as ComplexField;
                if (field != null)
                {
                    context._AddToFieldsListOld(field.FieldID, field.Name);
                }
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <param name="followers"></param>
        /// <returns></returns>
        public override bool _ImportOA(IPropertyBase target, ImportOAContext context, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            // Returns false without reading anything when the target is not a container.
            IContainerBase container = target as IContainerBase;
            if (container == null)
            {
                return false;
            }

            ObjectID typeID = ComponentType;
            Type type;
            // The element type comes from the container's repository when ComponentType is valid.
            // Otherwise the cached _ComponentType is used.
            if (typeID.IsValid())
            {
                type = container._Repository.TryGet<Type>(typeID);
            }
            else
            {
                type = _ComponentType;
            }

            // The followers set gains Comma and RightParent, so each element parser stops at a
            // separator or the closing parenthesis.
            HashSet<ImportOAContext.ImportSymbol> newFollowers = ImportOAContext._CloneSymbolSet(followers, ImportOAContext.ImportSymbol.Comma, ImportOAContext.ImportSymbol.RightParent);

            // The context yields one bool per list position, and each true value means an element
            // follows in the input.
            IEnumerable<bool> iter = context._ImportContainer(newFollowers);

            int I = 0;
            foreach (bool elementTest in iter)
            {
                if (elementTest)
                {
                    container.Extend(typeID);
                    IPropertyBase element = container.Property(I);
                    // The appended element may not be visible at once, so the repository is
                    // synchronized and the lookup retried up to 5 times.
                    for (int _i = 0; element == null && _i < 5; _i++)
                    {
                        container._Repository._Synchronize();
                        element = container.Property(I);
                    }

                    if (element != null)
                    {
                        if (type._ImportOA(element, context, newFollowers))
                        {
                            I++;
                        }
                        else
                        {
                            container.Remove(I);
                        }
                    }
                    else
                    {
                        Log.Error("New created element in container is null !");
                        container.Remove(I);
                    }
                }
            }

            // Returns true for every container target, whatever happened to individual elements.
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="context"></param>
        /// <param name="fieldDefinition"></param>
        /// <param name="followers"></param>
        /// <returns></returns>
        public override bool _ImportOAextended(IPropertyBase target, ImportOAContext context, object fieldDefinition, HashSet<ImportOAContext.ImportSymbol> followers)
        {
            // Imports a single element at index 0. An element is appended only when the container
            // is empty; otherwise the existing first element is reused.
            IContainerBase container = target as IContainerBase;
            if (container == null)
            {
                return false;
            }

            ObjectID typeID = ComponentType;
            Type type;
            if (typeID.IsValid())
            {
                type = container._Repository.TryGet<Type>(typeID);
            }
            else
            {
                type = _ComponentType;
            }

            int I = 0;
            if (container.Count <= 0)
            {
                container.Extend(typeID);
            }
            IPropertyBase element = container.Property(I);
            // Same retry as _ImportOA: up to 5 synchronizations while element 0 is still null.
            for (int _i = 0; element == null && _i < 5; _i++)
            {
                container._Repository._Synchronize();
                element = container.Property(I);
            }

            if (element != null)
            {
                if (type._ImportOAextended(element, context, fieldDefinition, followers))
                {
                    I++;
                }
                else
                {
                    // A failed import removes element 0, even when that element existed before
                    // this call.
                    container.Remove(I);
                }
            }
            else
            {
                Log.Error("New created element in conatiner is null !");
                container.Remove(I);
            }
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        /// <param name="output"></param>
        public override void _Serialize(SerializationContext context, IPropertyBase prop, BinaryWriter output)
        {
            // Binary layout: an Int32 count, then for each non-null element a 0 byte, a 16-byte
            // type ID when that element's type is a complex value type, and the element payload,
            // with a final 3 byte. Null elements are logged and skipped, so the count can be
            // larger than the number of entries written.
            IContainerBase container = prop as IContainerBase;
            int count = container.Count;
            output.Write(count);
            for (int I = 0; I < count; I++)
            {
                IPropertyBase property = container.Property(I);
                Type type = property?.PropertyType;
                if (property != null && type != null)
                {
                    // Code 0 marks an element entry. Code 3 marks the end of the list.
                    output.Write((byte)0);             // container element Code(0), element is Type
                    if (type.IsComplexValueType())
                    {
                        output.Write(type.ObjectID.ToByteArray(), 0, 16);
                    }
                    type._Serialize(context, property, output);
                }
                else
                {
                    // The missing element is only logged. Nothing is written for it, so the stream
                    // stays readable because the reader stops on the end code.
                    Log.ErrorFormat("({0}._Serialize) PropertyType is null !", this.GetType().Name);
                }
            }
            output.Write((byte)3);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            IContainerBase container = target as IContainerBase;
            if (container != null)
            {
                // The loop is driven by the code bytes rather than this count: it ends on code 3
                // and throws on any unknown code.
                int count = input.ReadInt32();
                int I = 0;
                bool end = false;
                while (!end)
                {
                    byte code = input.ReadByte();
                    switch (code)
                    {
                        case 0:
                            Type type;
                            // A 16-byte type ID is read only when the component type is a complex
                            // value type. That type is then looked up in this type's repository.
                            if (_ComponentType.IsComplexValueType())
                            {
                                ObjectID typeID = new ObjectID(input.ReadBytes(16));
                                type = _Repository.TryGet<Type>(typeID);
                            }
                            else
                            {
                                type = _ComponentType;
                            }
                            container.Extend(type);
                            IPropertyBase property = container.Property(I);
                            type._Deserialize(context, input, property);
                            I++;
                            break;

                        case 3:
                            end = true;
                            break;

                        default:
                            throw new Exception(string.Format("Unknown Code during Container deserialization: {0}", code));
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="source"></param>
        /// <param name="dstRepository"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
        {
            // Each source element is appended to the target with the source element's type and
            // copied by that type. Property(I) reaches the new element only when the target
            // started empty. The method always returns null.
            IContainerBase sourceContainer = source as IContainerBase;
            IContainerBase targetContainer = target as IContainerBase;
            if (sourceContainer != null && targetContainer != null)
            {
                for (int I = 0; I < sourceContainer.Count; I++)
                {
                    IPropertyBase property = sourceContainer.Property(I);
                    targetContainer.Extend(property.PropertyType.ObjectID);
                    IPropertyBase other = targetContainer.Property(I);
                    property.PropertyType._LocalCopy(context, property, dstRepository, other);
                }
            }
            return null;
        }

        /// <summary>
        /// Called on local copy of a complex target(this)
        /// via _Copy(Context, Object srcProperty,..) on Complex
        /// via Property.copy(Context, Source),
        /// Source i.E. data::{Copy(upper-Element, Element) {data::_Property::Reference(dat1)}}
        /// Context.Inverse == lower-Element == data::_Property::reference()
        /// Context.Distance== 1
        /// Context.Outer   == data::config::_Property
        /// Context.Element == data::_Property::Expression/loopExpression::SourcePropertyType [<Component>Data::_<Property>]
        /// </summary>
        /// <param name="context"></param>
        /// <param name="source"></param>
        /// <param name="detailHead"></param>
        /// <param name="detail"></param>
        public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail)
        {
            // One IndexDetail is reused, with its Index set per element. For each element an
            // Extend is pushed to the destination repository. detail.Link then points at the index
            // while the element type pushes its own modifications, and is cleared afterwards.
            IContainerBase sourceContainer = source as IContainerBase;
            if (sourceContainer != null && detail != null)
            {
                Modification.IndexDetail detailNode = new Modification.IndexDetail(0);
                for (int I = 0; I < sourceContainer.Count; I++)
                {
                    IPropertyBase property = sourceContainer.Property(I);
                    detailNode.Index = I;
                    context.DstRepository.PushModification(new Modification.Extend(detailHead, property.PropertyType.ObjectID));
                    detail.Link = detailNode;
                    property.PropertyType._RemoteCopy(context, property, detailHead, detailNode);
                    detail.Link = null;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        /// <param name="myParent"></param>
        public override void _Analyse(AnalyseContext context, IPropertyBase prop, AnalyseObject myParent)
        {
            // Field-definition containers are skipped. Every other non-null element is analysed by
            // the component type, not by the element's own type.
            IContainerValueProperty<ComplexField> Fields = prop as IContainerValueProperty<ComplexField>;
            if (Fields == null)
            {
                IContainerBase container = prop as IContainerBase;
                int count = container.Count;
                int I = 0;
                for (int idx = 0; idx < count; idx++)
                {
                    IPropertyBase property = container.Property(idx);
                    if (property != null)
                    {
                        _ComponentType._Analyse(context, property, myParent);
                        I++;
                    }
                }
            }
        }

        /// <summary>
        /// Generic traversal of Container: TReturnType _Traverse(IPropertyBase prop, TContextType context, TPredicate predicate, TAction action)
        /// </summary>
        /// <param name="context"></param>
        /// <param name="prop"></param>
        /// <param name="objectHandler"></param>
        /// <param name="descendTest"></param>
        /// <param name="descendFieldTest"></param>
        /// <param name="handler"></param>
        /// <param name="P1"></param>
        /// <param name="P2"></param>
        /// <returns></returns>
        public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>(TContextType context, IPropertyBase prop, _TraverseObjectHandler<TContextType> objectHandler, _DescendTestHandler<TContextType> descendTest, _DescendTestField<TContextType> descendFieldTest, _TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
        {
            // Each non-null element with a type is traversed by that element's own type. When
            // CollectPath is set, a "[I]" path segment wraps the call and the finally block pops
            // it, so the path stays balanced if an element throws.
            IContainerBase container = prop as IContainerBase;
            int count = container.Count;
            for (int I = 0; I < count; I++)
            {
                IPropertyBase property = container.Property(I);
                if (property != null)
                {
                    if (property.PropertyType != null)
                    {
                        if (context.CollectPath)
                        {
                            context.PushPath("[" + I.ToString() + "]");
                        }
                        try
                        {
                            property.PropertyType._Traverse<TReturnType, TContextType, TP1, TP2>(context, property, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
                        }
                        finally
                        {
                            if (context.CollectPath)
                            {
                                context.PopPath();
                            }
                        }
                    }
                    else
                    {
                        // An element without a PropertyType is logged under its name and skipped.
                        Log.WarnFormat("(Container._Traverse) PropertyType is NULL : {0}", property._This.Name);
                    }
                }
            }
            // The nested traversal results are discarded, and the default of TReturnType is always
            // returned.
            return default(TReturnType);
        }

    }
}
