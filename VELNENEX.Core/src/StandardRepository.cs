/*
 * Builds, when the repository is constructed, an in-memory catalogue that describes the object
 * model itself. Initialize runs a fixed sequence of Initialize* steps while the Initializing flag
 * is set, so getObject and createObject are served from the local tables and each step can find,
 * by fixed ID, the folders and classes made by earlier steps. InitializeStandardObjects hand-wires
 * the self-describing core through InitObject, InitType, InitComplexType, InitContainerType and
 * InitField, using cached type members such as _ObjectType and _StringType. The later steps use
 * the ordinary create and get calls, and AddDictionary files each result under a folder, setting
 * Parent and Group. When the build finishes, lookup and creation go to BaseRepository, and only
 * then is the parent repository attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELNENEX.Core.Types;
using VELNENEX.Core.Resource;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Actions;
using static VELNENEX.Core.User;

namespace VELNENEX.Core
{
    /// <summary>
    /// Repository that builds the fixed catalogue in memory when constructed: core types, classes,
    /// folders, status messages, access lists, resource classes, option and action classes, and the
    /// built-in functions of the expression language. While the catalogue is being built, every
    /// lookup and creation stays local. Once it is built, both go to BaseRepository.
    /// </summary>
    public class StandardRepository : Repository
    {
        /// <summary>
        /// Backs Initializing. It is true only while Initialize runs, and that decides whether
        /// getObject and createObject use the local tables or the underlying store.
        /// </summary>
        bool m_Initializing;
        /// <summary>
        /// Shared default for every creation and modification date set by InitObject, so all
        /// bootstrapped objects carry the same fixed timestamp rather than the time of start-up.
        /// </summary>
        static readonly System.DateTime _DT = System.DateTime.FromBinary(617631003000000000);

        #region Internal Standard Types

        /* Predefined Classes */
        VELNENEX.Core.Types.String _StringType;
        /// <summary>
        /// Held so InitField and the bootstrap properties can refer to the Type class before it is
        /// reachable by ID. These fields are filled in the first pass of InitializeStandardObjects
        /// and must be set before any InitField or InitObject call.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _TypeClass;
        /// <summary>
        /// The ComplexField type. Every FieldProperty that InitField builds is created with it as
        /// its type, so each field definition in the catalogue is typed as a ComplexField,
        /// whichever TFieldType subclass is used.
        /// </summary>
        VELNENEX.Core.Types.ComplexType _ComplexField;
        VELNENEX.Core.Types.ComplexType _InterfaceField;
        /// <summary>
        /// The ObjectType class object, which is the class of every class. Each bootstrap
        /// ObjectProperty in InitializeStandardObjects, apart from ObjectType itself, receives it
        /// as its type, so it has to be assigned right after ObjectType is constructed.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _ObjectType;
        /// <summary>
        /// The Object class. InitObject uses it as the type of the Parent and Group header
        /// properties, so both properties hold references to objects rather than plain values.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _ObjectClass;
        /// <summary>
        /// The ComplexType class. InitComplexType uses it as the type of the BaseType property, so
        /// a base type is stored as a reference to a complex type.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _ComplexType;
        /// <summary>
        /// The Container class. InitContainerType uses it as the type of each ComponentType
        /// property.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _ContainerType;
        /// <summary>
        /// The Container&lt;ComplexField&gt; type. Fields containers created outside the first-pass
        /// block are built on it, such as the one for the Object class and those for the expression
        /// types in InitializeExpressionClasses.
        /// </summary>
        VELNENEX.Core.Types.Container _ContainerComplexFieldType;
        /// <summary>
        /// Type of the CreationDate and ModificationDate header properties, whose starting value
        /// InitObject takes from _DT.
        /// </summary>
        VELNENEX.Core.Types.DateTime _DateTimeType;
        /// <summary>
        /// Type of the Inactive header property that InitObject creates.
        /// </summary>
        VELNENEX.Core.Types.Bool _BooleanType;
        /// <summary>
        /// Type of the ACL header property, so an object's ACL is stored as a reference to an
        /// access-list object. InitializeACL later fills in the default where it is still null.
        /// </summary>
        VELNENEX.Core.Types.ObjectType _ACLClass;
        /// <summary>
        /// Type of the FieldID sub-property that InitField sets on every field definition it
        /// creates.
        /// </summary>
        VELNENEX.Core.Types.FieldID _FieldIDType;
        #endregion

        /// <summary>
        /// Order matters here. Caching is switched off and the whole catalogue is built before
        /// ParentRepository is assigned, so the parent is never consulted during Initialize.
        /// </summary>
        public StandardRepository(IRepository parentRepository)
            : base("STANDARD", null, null, typeof(ObjectProperty<>))
        {
            // Turned off before Initialize so the bootstrap objects are held directly in the local
            // tables.
            EnableCaching = false;
            // Runs the whole build synchronously. When it returns, every catalogue object exists
            // in the local tables, CallInitPhase2 has run, and Initializing is false again.
            Initialize();
            // Assigned only after Initialize has returned, so no step of the build can depend on
            // the parent repository.
            ParentRepository = parentRepository;
            _RepositoryID = _RepositoryID;
        }

        /// <summary>
        /// Public and read-only from outside. Only Initialize changes it, through the private
        /// setter, and getObject and createObject branch on it.
        /// </summary>
        public bool Initializing
        {
            get { return m_Initializing; }
            private set { m_Initializing = value; }
        }

        /// <summary>
        /// While Initializing, reads only the local objects being built. After that, reads always
        /// go to BaseRepository, so the local copy here is not consulted again.
        /// </summary>
        public override IObjectProperty getObject(ObjectID objectID)
        {
            // Assigned exactly once by one of the two branches below. Nothing falls back from one
            // source to the other.
            IObjectProperty result;
            // During the build, this also keeps get/tryGet calls inside the Initialize* methods
            // from reaching a store that does not yet hold these objects.
            if (Initializing)
            {
                // During the build there is no fallback. An ID that has not yet been created
                // locally is not looked up in BaseRepository, so every Initialize* step can only
                // see objects made by earlier steps.
                result = getLocalObject(objectID);
            }
            else
            {
                // This is the only branch taken once the constructor's Initialize call has
                // returned.
                result = BaseRepository.getObject(objectID);
            }
            return result;
        }

        /// <summary>
        /// During the build, objects are created locally through the base implementation;
        /// afterwards every creation is delegated to BaseRepository. The frozen flag is passed on
        /// unchanged in both cases.
        /// </summary>
        public override IObjectProperty createObject(ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            // As in getObject, exactly one branch supplies the result, and nothing is retried in
            // the other source.
            IObjectProperty result;
            if (Initializing)
            {
                // The createObject calls made during the build end here, such as the expression
                // classes in InitializeExpressionClasses and the Int64, UInt32, UInt64 and Double
                // type objects. So these objects are created in this repository's local tables.
                result = base.createObject(classID, newObjectID, frozen);
            }
            else
            {
                // After the build, new objects do not enter this repository's local tables through
                // this method. The class ID, new ID and frozen flag are handed on as they are.
                result = BaseRepository.createObject(classID, newObjectID, frozen);
            }
            return result;
        }

        public void MyAddObject(ObjectID objectID, IObjectProperty obj)
        {
        }

        /// <summary>
        /// Every property created for this repository is a source property with no extra arguments,
        /// whatever the parent or index.
        /// </summary>
        public override IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType,
            IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            // The parent and index are passed on as given, so the new property's place in its
            // owner comes entirely from the caller. The two trailing nulls fill the factory's
            // remaining arguments.
            return factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
        }

        /// <summary>
        /// The isHeaderProperty argument is not used: header and body properties are created the
        /// same way. If the factory result is not a T, prop is set to null by the as-cast.
        /// </summary>
        public override void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType,
            IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            // The factory call is the same as in the non-generic overload. Only the as-cast to T
            // differs, and it is the only place where the result can turn into null.
            prop = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }

        public override void Save()
        {
        }

        public override void Compact(bool separateUnused)
        {
        }

        public override void Purge(int beforedays)
        {
        }

        /// <summary>
        /// Files an object under a folder by appending its ID to the folder's Objects container. It
        /// does nothing when the folder is null or the ID is not yet a local object, so the target
        /// must have been created earlier in the build.
        /// </summary>
        private void AddDictionary(Dictionary dict, ObjectID ID, bool parentToDict)
        {
            // The entry is read through getLocal rather than getObject. A null result makes the
            // whole call do nothing: no Parent or Group change and no Append.
            VELNENEX.Core.Object entry = this.getLocal<VELNENEX.Core.Object>(ID);
            // Both must be present. If the folder is null, the entry is left unchanged even when
            // it exists, so a wrong folder ID in a caller files nothing at all.
            if (dict != null && entry != null)
            {
                // With parentToDict false, an existing Parent is kept and only a missing one is
                // filled in. The two-argument overload always passes true, which overwrites any
                // Parent already set.
                if (parentToDict || entry.Parent.IsNull())
                {
                    // Capped entries are made their own parent rather than children of the folder
                    // that lists them.
                    if (entry is ICapped)
                    {
                        // For an ICapped entry, Parent ends up equal to its own ObjectID. This is
                        // the same self-parenting the root folder gets in
                        // InitializeStandardDictionaries, so walking up the Parent chain stops at
                        // it.
                        entry.Parent = entry.ObjectID;
                    }
                    else
                    {
                        // In every other case Parent is the folder's ID. A class filed under
                        // Classes, for example, gets Parent equal to Standard.ClassesDictionaryID,
                        // and a folder filed under the root gets SystemDictionaryID.
                        entry.Parent = dict.ObjectID;
                    }
                }
                // Every catalogue object is expected to carry a Group. A missing one is reported
                // on the console and replaced with the object's own ID, so the build continues.
                if (entry.Group.IsNull())
                {
                    // The warning is printed once per filing, using the entry's Name, so an entry
                    // filed twice without a Group would be reported only the first time, since the
                    // line below sets it.
                    System.Console.WriteLine("WARNING: StandardRepository -- Group of {0} not set.", entry.Name);
                    // The fallback Group is the object's own ID, which is also the value almost
                    // every Initialize* step sets explicitly before filing.
                    entry.Group = entry.ObjectID;
                }
                ((IContainerBase)dict.Objects).Append(Standard.ObjectClassID, ID);
            }
        }

        /// <summary>
        /// Shorthand that always re-parents the entry to the folder it is filed in.
        /// </summary>
        private void AddDictionary(Dictionary dict, ObjectID ID)
        {
            // Passing true makes filing order matter. If an object is filed in two folders, the
            // later call decides its Parent unless the entry is ICapped. The Objects containers of
            // both folders still list it.
            AddDictionary(dict, ID, true);
        }

        #region Build-In
        /// <summary>
        /// Registers a built-in function on a type. The parameters come as alternating name /
        /// type-ID pairs: ("Format", StringTypeID) declares one string parameter named Format. If
        /// typeID does not resolve to a Type, nothing is registered and no error is raised.
        /// </summary>
        private void AddIntrinsic(ObjectID typeID, string name, ObjectID resultType,
                                   params object[] parameters)
        {
            // tryGet is used so that an ID that does not resolve to a Type leads to the null
            // branch below, and the registration is silently skipped.
            VELNENEX.Core.Types.Type type = tryGet<VELNENEX.Core.Types.Type>(typeID);
            if (type != null)
            {
                // The parameters reach Type.AddIntrinsic as the flat alternating array. Pairing
                // names with type IDs is left to that method, so an odd-length list is not checked
                // here.
                type.AddIntrinsic(name, resultType, parameters);
            }
        }
        /// <summary>
        /// Declares the intrinsics the expression language can call on each standard type. This
        /// runs after every class and type in the catalogue exists, because AddIntrinsic skips
        /// types it cannot find. The same name may be registered twice with different parameter
        /// lists, as ToString with and without Format.
        /// </summary>
        private void InitializeStandardFunctions()
        {
            // Intrinsics on the Object class apply to every object in the catalogue. UserRoot()
            // used in the ACL name overrides below is declared here.
            AddIntrinsic(Standard.ObjectClassID, "ToString", Standard.StringTypeID);
            // Is takes one ComplexType-typed parameter called Type and yields Bool. Because it
            // sits on the Object class, every object in the catalogue can use it.
            AddIntrinsic(Standard.ObjectClassID, "Is", Standard.BoolTypeID,
                "Type", Standard.ComplexTypeID);
            // FindParent returns an Object-class reference. A result typed by a class can be
            // followed by further member access in an expression, in the same way UserRoot().Name
            // is in the ACL name overrides.
            AddIntrinsic(Standard.ObjectClassID, "FindParent", Standard.ObjectClassID,
                "Type", Standard.ComplexTypeID);
            // IsValid, IsReadable and IsWriteable take no parameters and all return Bool.
            AddIntrinsic(Standard.ObjectClassID, "IsValid", Standard.BoolTypeID);
            AddIntrinsic(Standard.ObjectClassID, "IsReadable", Standard.BoolTypeID);
            AddIntrinsic(Standard.ObjectClassID, "IsWriteable", Standard.BoolTypeID);
            // The result type is the Application class ID, so the Application intrinsics
            // registered at the end of this method can be chained on its result. That class is
            // defined in InitializeUtilityObjects, which runs earlier.
            AddIntrinsic(Standard.ObjectClassID, "Application", VELNENEX.Core.Application._ClassID);
            // FullPath and ObjectID both return String, so an object's ID is exposed to
            // expressions as text rather than as a reference.
            AddIntrinsic(Standard.ObjectClassID, "FullPath", Standard.StringTypeID);
            AddIntrinsic(Standard.ObjectClassID, "ObjectID", Standard.StringTypeID);
            // DatabaseRoot and UserRoot both return the Dictionary class. The Find, Locate and
            // Search intrinsics registered on Dictionary below therefore apply to their results.
            AddIntrinsic(Standard.ObjectClassID, "DatabaseRoot", Standard.DictionaryClassID);
            AddIntrinsic(Standard.ObjectClassID, "UserRoot", Standard.DictionaryClassID);
            /* End of ObjectClass intrinsics */
            AddIntrinsic(Standard.BoolTypeID, "ToString", Standard.StringTypeID);

            // Int32 reaches Float through Float(). Its only Double-valued intrinsic is Pow2.
            AddIntrinsic(Standard.Int32TypeID, "Float", Standard.FloatTypeID);
            AddIntrinsic(Standard.Int32TypeID, "Abs", Standard.Int32TypeID);
            AddIntrinsic(Standard.Int32TypeID, "Pow2", Standard.DoubleTypeID);
            // Int32 gets both forms of ToString, the parameterless one here and the Format one on
            // the next line. The two registrations differ only in their parameter list.
            AddIntrinsic(Standard.Int32TypeID, "ToString", Standard.StringTypeID);
            AddIntrinsic(Standard.Int32TypeID, "ToString", Standard.StringTypeID, "Format", Standard.StringTypeID);
            /* End of Int32TypeID intrinsics */

            AddIntrinsic(Standard.FloatTypeID, "Int", Standard.Int32TypeID);
            // Abs, Trunc, Round, Ceiling and Floor on Float return Float, not Int32. Of the Float
            // intrinsics, only Int converts to Int32.
            AddIntrinsic(Standard.FloatTypeID, "Abs", Standard.FloatTypeID);
            AddIntrinsic(Standard.FloatTypeID, "Trunc", Standard.FloatTypeID);
            AddIntrinsic(Standard.FloatTypeID, "Round", Standard.FloatTypeID);
            AddIntrinsic(Standard.FloatTypeID, "Ceiling", Standard.FloatTypeID);
            AddIntrinsic(Standard.FloatTypeID, "Floor", Standard.FloatTypeID);
            // Sqrt on Float returns Float. Double's Sqrt below returns Double, so the value kind
            // is kept.
            AddIntrinsic(Standard.FloatTypeID, "Sqrt", Standard.FloatTypeID);
            // Float registers only the Format form of ToString, without the parameterless one that
            // Int32, DateTime and TimeSpan have.
            AddIntrinsic(Standard.FloatTypeID, "ToString", Standard.StringTypeID, "Format", Standard.StringTypeID);
            /* End of FloatTypeID intrinsics */

            AddIntrinsic(Standard.DoubleTypeID, "Int", Standard.Int32TypeID);
            // Double can narrow to Float and to Int32. No intrinsic in this method widens Float to
            // Double.
            AddIntrinsic(Standard.DoubleTypeID, "Float", Standard.FloatTypeID);
            AddIntrinsic(Standard.DoubleTypeID, "Abs", Standard.DoubleTypeID);
            AddIntrinsic(Standard.DoubleTypeID, "Trunc", Standard.DoubleTypeID);
            AddIntrinsic(Standard.DoubleTypeID, "Round", Standard.DoubleTypeID);
            AddIntrinsic(Standard.DoubleTypeID, "Ceiling", Standard.DoubleTypeID);
            AddIntrinsic(Standard.DoubleTypeID, "Floor", Standard.DoubleTypeID);
            // Double mirrors Float's rounding and Sqrt functions, with every result typed Double.
            AddIntrinsic(Standard.DoubleTypeID, "Sqrt", Standard.DoubleTypeID);
            // Double also has only the Format form of ToString, like Float.
            AddIntrinsic(Standard.DoubleTypeID, "ToString", Standard.StringTypeID, "Format", Standard.StringTypeID);
            /* End of DoubleTypeID intrinsics */

            AddIntrinsic(Standard.DateTimeTypeID, "ToString", Standard.StringTypeID);
            // DateTime has both ToString forms, the parameterless one above and this one with a
            // Format string.
            AddIntrinsic(Standard.DateTimeTypeID, "ToString", Standard.StringTypeID, "Format", Standard.StringTypeID);
            /* End of DateTimeTypeID intrinsics */

            AddIntrinsic(Standard.TimeSpanTypeID, "Seconds", Standard.DoubleTypeID);
            // Seconds returns Double, so a TimeSpan can be turned into a plain number of seconds
            // in an expression.
            AddIntrinsic(Standard.TimeSpanTypeID, "ToString", Standard.StringTypeID);
            // TimeSpan has both ToString forms, like DateTime.
            AddIntrinsic(Standard.TimeSpanTypeID, "ToString", Standard.StringTypeID, "Format", Standard.StringTypeID);
            /* End of TimeSpanTypeID intrinsics */

            AddIntrinsic(Standard.StringTypeID, "Length", Standard.Int32TypeID);
            // Contains, EndsWith, StartsWith, IndexOf and LastIndexOf each take one parameter
            // named substr. The first three return Bool and the two index lookups return Int32.
            AddIntrinsic(Standard.StringTypeID, "Contains", Standard.BoolTypeID, "substr", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "EndsWith", Standard.BoolTypeID, "substr", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "IndexOf", Standard.Int32TypeID, "substr", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "LastIndexOf", Standard.Int32TypeID, "substr", Standard.StringTypeID);
            // PadLeft and PadRight declare only totalWidth. No padding-character parameter is
            // registered.
            AddIntrinsic(Standard.StringTypeID, "PadLeft", Standard.StringTypeID, "totalWidth", Standard.Int32TypeID);
            AddIntrinsic(Standard.StringTypeID, "PadRight", Standard.StringTypeID, "totalWidth", Standard.Int32TypeID);
            // Remove and Substring take two Int32 parameters, and the name/type pairs fix their
            // order: start first, then count or length.
            AddIntrinsic(Standard.StringTypeID, "Remove", Standard.StringTypeID, "start", Standard.Int32TypeID, "count", Standard.Int32TypeID);
            // Replace takes two strings, oldValue first and newValue second.
            AddIntrinsic(Standard.StringTypeID, "Replace", Standard.StringTypeID, "oldValue", Standard.StringTypeID, "newValue", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "StartsWith", Standard.BoolTypeID, "substr", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "Substring", Standard.StringTypeID, "start", Standard.Int32TypeID, "length", Standard.Int32TypeID);
            // ToLower, ToUpper, Trim, TrimEnd and TrimStart take no parameters and return String.
            AddIntrinsic(Standard.StringTypeID, "ToLower", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "ToUpper", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "Trim", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "TrimEnd", Standard.StringTypeID);
            AddIntrinsic(Standard.StringTypeID, "TrimStart", Standard.StringTypeID);
            // Distance takes a candidate string and returns an Int32.
            AddIntrinsic(Standard.StringTypeID, "Distance", Standard.Int32TypeID, "candidate", Standard.StringTypeID);
            /* End of StringTypeID intrinsics */

            AddIntrinsic(Standard.DictionaryClassID, "Find", Standard.ObjectClassID, "Name", Standard.StringTypeID);
            // Find, Locate and Search share one signature: a Name string in and an Object
            // reference out. Only the intrinsic name tells them apart.
            AddIntrinsic(Standard.DictionaryClassID, "Locate", Standard.ObjectClassID, "Name", Standard.StringTypeID);
            AddIntrinsic(Standard.DictionaryClassID, "Search", Standard.ObjectClassID, "Name", Standard.StringTypeID);
            /* End of DictionaryClassID intrinsics */

            AddIntrinsic(VELNENEX.Core.Application._ClassID, "Option", Option._ClassID, "toolName", Standard.StringTypeID, "objectKey", Standard.ObjectClassID, "optionName", Standard.StringTypeID);
            // These Application intrinsics refer to the Application, Option, Connection and
            // DatabaseInfo classes. All of them are created in InitializeUtilityObjects, which
            // Initialize runs before this method, so AddIntrinsic finds Application._ClassID.
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "Connection", VELNENEX.Core.Storage.Connection._ClassID);
            // AppName and the four Product* functions take no parameters and return String.
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "AppName", Standard.StringTypeID);
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "ProductVersion", Standard.StringTypeID);
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "ProductTitle", Standard.StringTypeID);
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "ProductCompany", Standard.StringTypeID);
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "ProductName", Standard.StringTypeID);
            // The result is the DatabaseInfo class, whose fields ProductVersion, Product,
            // DatabaseID and DatabaseCreationDate are declared in InitializeUtilityObjects.
            AddIntrinsic(VELNENEX.Core.Application._ClassID, "DatabaseInfo", DatabaseInfo._ClassID);
            /* End of Application intrinsics */
        }
        #endregion

        #region Object Flags
        /// <summary>
        /// Creates the single predefined flag, Frozen, and files it in the ObjectFlags folder. That
        /// folder must already exist, so this runs after InitializeStandardDictionaries.
        /// </summary>
        private void InitializeObjectFlags()
        {
            // Typed as IRepository so the interface's generic get<T> and create<T> are in reach.
            // The same pattern opens each Initialize* method in this class.
            IRepository repository = this;
            // The ObjectFlags folder is found by a GUID literal rather than a Standard constant.
            // InitializeStandardDictionaries creates it with the same literal, so the two must
            // change together.
            Dictionary flag_dict = repository.get<Dictionary>(new ObjectID("102164BC-EAB1-42F1-8AA4-A9D31826C818"));
            // Its ID is the fixed ObjectFlag.Frozen key, so code that tests for a frozen object
            // can refer to it without a lookup.
            ObjectFlag flag_frozen = repository.create<ObjectFlag>(ObjectFlag._ClassID, ObjectFlag.Frozen, false);
            // The display name is given explicitly. Only the ID, ObjectFlag.Frozen, is fixed by a
            // constant.
            flag_frozen.Name = "Frozen";
            // Group is set to the flag's own ID, as for nearly every catalogue object, so
            // AddDictionary does not print its warning.
            flag_frozen.Group = flag_frozen.ObjectID;
            // Filed through the two-argument AddDictionary, so the flag's Parent becomes the
            // ObjectFlags folder.
            AddDictionary(flag_dict, flag_frozen.ObjectID);
        }
        #endregion

        #region Expressions
        /// <summary>
        /// Defines the field classes ExpressionTextField and ExpressionResultField. Then, for each
        /// value kind (Int32, Bool, Double, Float, String, Blob, Object), it defines an expression
        /// class and one type object of that class. Each type carries two fields: Expression holds
        /// the source text as a string, and Result holds the evaluated value in the matching
        /// standard type.
        /// </summary>
        private void InitializeExpressionClasses()
        {
            IRepository repository = this;
            Dictionary classes_dict = repository.get<Dictionary>(Standard.ClassesDictionaryID);
            // The target folders differ by kind of object. The field classes go to the Internal
            // class folder, the expression classes to TypeClasses, and the expression type objects
            // to Types.
            Dictionary classes_int = repository.get<Dictionary>(Standard.InternClassesDictionaryID);
            Dictionary typeclasses_dict = repository.get<Dictionary>(Standard.TypeClassesDictionaryID);
            Dictionary types_dict = repository.get<Dictionary>(Standard.TypesDictionaryID);

            VELNENEX.Core.Types.ComplexType expression_field;
            VELNENEX.Core.Types.ComplexType result_field;

            // The field classes derive from ComplexField, so InitField<ExpressionTextField> and
            // InitField<ExpressionResultField> can build fields of these kinds.
            expression_field = repository.create<VELNENEX.Core.Types.ComplexType>(Standard.ComplexTypeID,
                ExpressionTextField._ClassID, false);
            // Ties the catalogue class to the ExpressionTextField CLR class.
            // InitField<ExpressionTextField> later builds a FieldProperty<ExpressionTextField> for
            // fields of this kind.
            expression_field._UnderlyingType = typeof(ExpressionTextField);
            // BaseType is set by ID to the ComplexField type, so this field class inherits
            // FieldID, Name, DataType, Expression and Init from it.
            expression_field.BaseType = Standard.ComplexFieldTypeID;
            expression_field.Name = "ExpressionTextField";
            expression_field.Group = expression_field.ObjectID;
            // Filed under the Internal class folder, as ExpressionResultField is below.
            AddDictionary(classes_int, expression_field.ObjectID);

            result_field = repository.create<VELNENEX.Core.Types.ComplexType>(Standard.ComplexTypeID,
                 ExpressionResultField._ClassID, false);
            // The result field class gets the same shape as the text field class. Only its CLR
            // type, name and ID differ.
            result_field._UnderlyingType = typeof(ExpressionResultField);
            result_field.BaseType = Standard.ComplexFieldTypeID;
            result_field.Name = "ExpressionResultField";
            result_field.Group = result_field.ObjectID;
            AddDictionary(classes_int, result_field.ObjectID);

            // createObject returns the untyped property, and the as-cast relies on this repository
            // creating ObjectProperty<ObjectType> for ObjectTypeID. Any other result leaves iClass
            // null and fails on the next line.
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iClass = repository.createObject(Standard.ObjectTypeID,
                ExpressionInt32._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            // The class object's CLR type is ExpressionInt32, while the type object created below
            // uses ExpressionValue<int>. The two are distinct CLR types.
            iClass.Value._UnderlyingType = typeof(ExpressionInt32);
            // Expression classes derive from ComplexType, so their instances are complex types
            // that carry a Fields container.
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Int32>";
            iClass.Value.Group = iClass.Value.ObjectID;
            // Filed by the class ID constant, which equals iClass.Value.ObjectID because that same
            // ID was passed to createObject.
            AddDictionary(typeclasses_dict, ExpressionInt32._ClassID);

            // The type object gets the expression class as its class and the expression type ID as
            // its own ID. Its underlying CLR type is the generic ExpressionValue<T> for the
            // matching value kind.
            ObjectProperty<ExpressionInt32> iExpression = repository.createObject(ExpressionInt32._ClassID,
                ExpressionInt32._TypeID, false) as ObjectProperty<ExpressionInt32>;
            iExpression.Value._UnderlyingType = typeof(ExpressionValue<int>);
            // The class object and the type object share the name Expression<Int32>, so only their
            // IDs, and the folders they are filed in, tell them apart.
            iExpression.Value.Name = "Expression<Int32>";
            iExpression.Value.Group = iExpression.Value.ObjectID;
            // The returned fields are stored in static members of ExpressionValue<int>, so every
            // later ExpressionValue<int> instance shares these definitions. Running this twice in
            // one process overwrites them.
            ExpressionValue<int>._field_Expression = InitField<ExpressionTextField>(iExpression._Value._prop_Fields, "Expression", ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            ExpressionValue<int>._field_Result = InitField<ExpressionResultField>(iExpression._Value._prop_Fields, "Result", ExpressionValue<int>._fieldID_Result, Standard.Int32TypeID);

            // iClass is reused for every kind. Each block finishes with its class object before
            // the next createObject replaces the reference.
            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionBool._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionBool);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Bool>";
            iClass.Value.Group = iClass.Value.ObjectID;
            AddDictionary(typeclasses_dict, ExpressionBool._ClassID);

            // The class ID passed here is the one created just above, so the class object must
            // exist locally before its type object is created from it.
            ObjectProperty<ExpressionBool> bExpression = repository.createObject(ExpressionBool._ClassID, ExpressionBool._TypeID, false) as ObjectProperty<ExpressionBool>;
            bExpression.Value._UnderlyingType = typeof(ExpressionValue<bool>);
            bExpression.Value.Name = "Expression<Bool>";
            // Group is set before the Fields container and the two field definitions are attached.
            // Neither of these depends on Group.
            bExpression.Value.Group = bExpression.Value.ObjectID;
            // For the remaining kinds, a Fields container is created here before InitField appends
            // to it. The later InitField calls use _prop_Fields directly and fail if it is not
            // set.
            bExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, bExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            // The Expression field always uses StringTypeID, whatever the value kind, because it
            // holds source text. Only the Result field's type changes between kinds.
            ExpressionValue<Boolean>._field_Expression = InitField<ExpressionTextField>(bExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            // The field IDs come from ExpressionValue<int> for every kind, so all seven Expression
            // fields share one field ID and all seven Result fields share another. The static
            // members receiving them, however, belong to each kind's own ExpressionValue
            // instantiation.
            ExpressionValue<Boolean>._field_Result = InitField<ExpressionResultField>(bExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.BoolTypeID);

            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionDouble._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionDouble);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Double>";
            iClass.Value.Group = iClass.Value.ObjectID;
            // Each expression class goes to TypeClasses as soon as it is defined. Its type object
            // is filed under Types only at the end of the method.
            AddDictionary(typeclasses_dict, ExpressionDouble._ClassID);

            // Double follows the same two-step pattern as Bool: the class object first, then the
            // type object with a fresh Fields container.
            ObjectProperty<ExpressionDouble> dbExpression = repository.createObject(ExpressionDouble._ClassID, ExpressionDouble._TypeID, false) as ObjectProperty<ExpressionDouble>;
            dbExpression.Value._UnderlyingType = typeof(ExpressionValue<double>);
            dbExpression.Value.Name = "Expression<Double>";
            dbExpression.Value.Group = dbExpression.Value.ObjectID;
            // The container's owner is dbExpression itself, and its field ID is ComplexType's
            // Fields ID. This is the same wiring the bootstrap types get in
            // InitializeStandardObjects.
            dbExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, dbExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            ExpressionValue<double>._field_Expression = InitField<ExpressionTextField>(dbExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            // For this kind the Result field is typed by DoubleTypeID, while Expression stays a
            // string.
            ExpressionValue<double>._field_Result = InitField<ExpressionResultField>(dbExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.DoubleTypeID);

            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionFloat._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionFloat);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Float>";
            iClass.Value.Group = iClass.Value.ObjectID;
            AddDictionary(typeclasses_dict, ExpressionFloat._ClassID);

            ObjectProperty<ExpressionFloat> flExpression = repository.createObject(ExpressionFloat._ClassID, ExpressionFloat._TypeID, false) as ObjectProperty<ExpressionFloat>;
            // Float maps to ExpressionValue<float>. In C# each closed generic type has its own
            // static fields, so the Float definitions do not overwrite the Double ones.
            flExpression.Value._UnderlyingType = typeof(ExpressionValue<float>);
            flExpression.Value.Name = "Expression<Float>";
            flExpression.Value.Group = flExpression.Value.ObjectID;
            flExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, flExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            // The static _field_Expression of ExpressionValue<float> is set here, once per process
            // run of this method.
            ExpressionValue<float>._field_Expression = InitField<ExpressionTextField>(flExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            ExpressionValue<float>._field_Result = InitField<ExpressionResultField>(flExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.FloatTypeID);

            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionString._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionString);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<String>";
            iClass.Value.Group = iClass.Value.ObjectID;
            AddDictionary(typeclasses_dict, ExpressionString._ClassID);

            ObjectProperty<ExpressionString> sExpression = repository.createObject(ExpressionString._ClassID,
                ExpressionString._TypeID, false) as ObjectProperty<ExpressionString>;
            // String expressions use ExpressionValue<string> as their CLR type.
            sExpression.Value._UnderlyingType = typeof(ExpressionValue<string>);
            sExpression.Value.Name = "Expression<String>";
            sExpression.Value.Group = sExpression.Value.ObjectID;
            sExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, sExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            ExpressionValue<string>._field_Expression = InitField<ExpressionTextField>(sExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            // For String both the Expression and Result fields are typed by StringTypeID. Only
            // their field IDs and field classes distinguish them.
            ExpressionValue<string>._field_Result = InitField<ExpressionResultField>(sExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.StringTypeID);

            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionBlob._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionBlob);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Blob>";
            iClass.Value.Group = iClass.Value.ObjectID;
            AddDictionary(typeclasses_dict, ExpressionBlob._ClassID);

            ObjectProperty<ExpressionBlob> blExpression = repository.createObject(ExpressionBlob._ClassID,
                ExpressionBlob._TypeID, false) as ObjectProperty<ExpressionBlob>;
            // Blob expressions are ExpressionValue<BlobData>. This is the same BlobData CLR type
            // that the TextFile and Image Data fields are declared with.
            blExpression.Value._UnderlyingType = typeof(ExpressionValue<VELNENEX.Core.Types.Blob.BlobData>);
            blExpression.Value.Name = "Expression<Blob>";
            blExpression.Value.Group = blExpression.Value.ObjectID;
            blExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, blExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            ExpressionValue<VELNENEX.Core.Types.Blob.BlobData>._field_Expression = InitField<ExpressionTextField>(blExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            // Result is typed by BlobTypeID, the type object finalised in
            // InitializeStandardObjects.
            ExpressionValue<VELNENEX.Core.Types.Blob.BlobData>._field_Result = InitField<ExpressionResultField>(blExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.BlobTypeID);

            iClass = repository.createObject(Standard.ObjectTypeID, ExpressionObject._ClassID, false) as ObjectProperty<VELNENEX.Core.Types.ObjectType>;
            iClass.Value._UnderlyingType = typeof(ExpressionObject);
            iClass.Value.BaseType = Standard.ComplexTypeID;
            iClass.Value.Name = "Expression<Object>";
            iClass.Value.Group = iClass.Value.ObjectID;
            AddDictionary(typeclasses_dict, ExpressionObject._ClassID);

            ObjectProperty<ExpressionObject> oExpression = repository.createObject(ExpressionObject._ClassID,
                ExpressionObject._TypeID, false) as ObjectProperty<ExpressionObject>;
            // Object expressions store an ObjectID, so their result is a reference to an object,
            // not the object itself.
            oExpression.Value._UnderlyingType = typeof(ExpressionValue<ObjectID>);
            oExpression.Value.Name = "Expression<Object>";
            oExpression.Value.Group = oExpression.Value.ObjectID;
            oExpression.Value._prop_Fields = new ContainerSourceProperty<VELNENEX.Core.ComplexField, System.Guid>(_ContainerComplexFieldType, oExpression, VELNENEX.Core.Types.ComplexType._fieldID_Fields);
            ExpressionValue<ObjectID>._field_Expression = InitField<ExpressionTextField>(oExpression._Value._prop_Fields, "Expression",
                ExpressionValue<int>._fieldID_Expression, Standard.StringTypeID);
            // Here the Result type is the Object class ID rather than a type ID, so the result is
            // typed as a reference to any object.
            ExpressionValue<ObjectID>._field_Result = InitField<ExpressionResultField>(oExpression._Value._prop_Fields, "Result",
                ExpressionValue<int>._fieldID_Result, Standard.ObjectClassID);

            // The expression type objects are filed under Types only after all of them exist,
            // while their classes went under TypeClasses as each was defined.
            AddDictionary(types_dict, ExpressionInt32._TypeID);
            AddDictionary(types_dict, ExpressionBool._TypeID);
            AddDictionary(types_dict, ExpressionDouble._TypeID);
            AddDictionary(types_dict, ExpressionFloat._TypeID);
            AddDictionary(types_dict, ExpressionString._TypeID);
            AddDictionary(types_dict, ExpressionBlob._TypeID);
            // Seven entries, one per kind, in the same order in which the kinds were built.
            AddDictionary(types_dict, ExpressionObject._TypeID);
        }
        #endregion

        #region Status
        /// <summary>
        /// Builds the status hierarchy and the predefined status messages. Status is the base class
        /// with a Message field. Error, Information, Severe, Success and Warning derive from it,
        /// and every predefined message is an instance of one of these, stored under a fixed ID
        /// from Status.ID so callers can look a message up by that ID.
        /// </summary>
        void InitializeStatusObjects()
        {
            IRepository repository = this;
            Dictionary classes_dict = repository.get<Dictionary>(Standard.ClassesDictionaryID);
            Dictionary classes_int = repository.get<Dictionary>(Standard.InternClassesDictionaryID);
            Dictionary types_dict = repository.get<Dictionary>(Standard.TypesDictionaryID);
            Dictionary typeclasses_dict = repository.get<Dictionary>(Standard.TypeClassesDictionaryID);
            // The Status folder's ID comes from Status._StatusDictID, the constant
            // InitializeStandardDictionaries also uses to create it.
            Dictionary status_dict = repository.get<Dictionary>(VELNENEX.Core.Status.Status._StatusDictID);

            // The Status base class derives directly from Object. The five severity classes below
            // each name it as their BaseType.
            VELNENEX.Core.Types.ObjectType status_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Status._ClassID, false);
            status_class._UnderlyingType = typeof(VELNENEX.Core.Status.Status);
            status_class.BaseType = Standard.ObjectClassID;
            status_class.Name = "Status";
            status_class.Group = status_class.ObjectID;
            // The Message field is declared only on the base Status class. The derived classes add
            // no fields and inherit it.
            status_class.AddField("Message", typeof(string), Standard.StringTypeID, null, VELNENEX.Core.Status.Status._fieldID_Message);
            // Classes and messages go into the same Status folder. There is no separate class
            // folder for the status hierarchy.
            AddDictionary(status_dict, status_class.ObjectID);

            VELNENEX.Core.Types.ObjectType error_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Error._ClassID, false);
            error_class._UnderlyingType = typeof(VELNENEX.Core.Status.Error);
            // Every severity class uses Status as its BaseType, so the hierarchy is one level deep
            // below Status.
            error_class.BaseType = VELNENEX.Core.Status.Status._ClassID;
            error_class.Name = "Error";
            error_class.Group = error_class.ObjectID;
            AddDictionary(status_dict, error_class.ObjectID);

            VELNENEX.Core.Types.ObjectType information_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Information._ClassID, false);
            information_class._UnderlyingType = typeof(VELNENEX.Core.Status.Information);
            information_class.BaseType = VELNENEX.Core.Status.Status._ClassID;
            information_class.Name = "Information";
            information_class.Group = information_class.ObjectID;
            // Information is filed next to Error, and the order of filing is the order of the
            // folder's Objects container.
            AddDictionary(status_dict, information_class.ObjectID);

            VELNENEX.Core.Types.ObjectType severe_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Severe._ClassID, false);
            severe_class._UnderlyingType = typeof(VELNENEX.Core.Status.Severe);
            severe_class.BaseType = VELNENEX.Core.Status.Status._ClassID;
            severe_class.Name = "Severe";
            severe_class.Group = severe_class.ObjectID;
            AddDictionary(status_dict, severe_class.ObjectID);

            VELNENEX.Core.Types.ObjectType success_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Success._ClassID, false);
            success_class._UnderlyingType = typeof(VELNENEX.Core.Status.Success);
            success_class.BaseType = VELNENEX.Core.Status.Status._ClassID;
            success_class.Name = "Success";
            success_class.Group = success_class.ObjectID;
            // Success, like the others, inherits only the Message field.
            AddDictionary(status_dict, success_class.ObjectID);

            VELNENEX.Core.Types.ObjectType warning_class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Status.Warning._ClassID, false);
            warning_class._UnderlyingType = typeof(VELNENEX.Core.Status.Warning);
            warning_class.BaseType = VELNENEX.Core.Status.Status._ClassID;
            warning_class.Name = "Warning";
            warning_class.Group = warning_class.ObjectID;
            // From here on all five severity classes exist, and the message objects below use them
            // as their classes.
            AddDictionary(status_dict, warning_class.ObjectID);

            // Each message is created with its severity class as class, so the class of a message
            // tells its severity. The variable type is Status because every severity class derives
            // from it.
            VELNENEX.Core.Status.Status success_success = repository.create<VELNENEX.Core.Status.Status>(
                success_class.ObjectID, VELNENEX.Core.Status.ID.Success, false);
            // This message is named after its severity class. The other messages are named after
            // the condition they report.
            success_success.Name = "Success";
            success_success.Group = success_success.ObjectID;
            // No placeholder, so this text is used as is.
            success_success.Message = "Successful completion.";
            AddDictionary(status_dict, success_success.ObjectID);

            VELNENEX.Core.Status.Status error_repositoryNotFound = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.RepositoryNotFound, false);
            error_repositoryNotFound.Name = "RepositoryNotFound";
            // Group follows the same own-ID rule as the classes.
            error_repositoryNotFound.Group = error_repositoryNotFound.ObjectID;
            // Messages containing {0} are format strings, meant to receive one argument. "Object
            // ID: {0} not found." with the ID 42 would read "Object ID: 42 not found." Messages
            // without a placeholder take no arguments.
            error_repositoryNotFound.Message = "Repository ID: {0} not found.";
            AddDictionary(status_dict, error_repositoryNotFound.ObjectID);

            VELNENEX.Core.Status.Status error_objectNotFound = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.ObjectNotFound, false);
            error_objectNotFound.Name = "ObjectNotFound";
            error_objectNotFound.Group = error_objectNotFound.ObjectID;
            error_objectNotFound.Message = "Object ID: {0} not found.";
            // Filed into the same Status folder as its class, so the folder mixes classes and
            // instances.
            AddDictionary(status_dict, error_objectNotFound.ObjectID);

            VELNENEX.Core.Status.Status error_classNotFound = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.ClassNotFound, false);
            error_classNotFound.Name = "ClassNotFound";
            error_classNotFound.Group = error_classNotFound.ObjectID;
            // With a class ID X this reads "Class ID: X not found.", following the same
            // one-argument pattern as ObjectNotFound.
            error_classNotFound.Message = "Class ID: {0} not found.";
            AddDictionary(status_dict, error_classNotFound.ObjectID);

            VELNENEX.Core.Status.Status error_classRequired = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.ClassRequired, false);
            error_classRequired.Name = "ClassRequired";
            error_classRequired.Group = error_classRequired.ObjectID;
            // ClassRequired contains no placeholder, so it takes no argument.
            error_classRequired.Message = "Class Required.";
            AddDictionary(status_dict, error_classRequired.ObjectID);

            // ObjectAlreadyExists is created with the Warning class, not Error, so it is reported
            // as a warning.
            VELNENEX.Core.Status.Status warning_objectAlreadyExists = repository.create<VELNENEX.Core.Status.Status>(
                warning_class.ObjectID, VELNENEX.Core.Status.ID.ObjectAlreadyExists, false);
            warning_objectAlreadyExists.Name = "ObjectAlreadyExists";
            warning_objectAlreadyExists.Group = warning_objectAlreadyExists.ObjectID;
            warning_objectAlreadyExists.Message = "Object ID: {0} already exists.";
            AddDictionary(status_dict, warning_objectAlreadyExists.ObjectID);

            // ObjectNotAccessible and ClassNotAccessible are errors, mirroring the ObjectNotFound
            // and ClassNotFound pair.
            VELNENEX.Core.Status.Status error_objectNoAccess = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.ObjectNotAccessible, false);
            error_objectNoAccess.Name = "ObjectNotAccessible";
            error_objectNoAccess.Group = error_objectNoAccess.ObjectID;
            error_objectNoAccess.Message = "Object ID: {0} not accessible.";
            AddDictionary(status_dict, error_objectNoAccess.ObjectID);

            VELNENEX.Core.Status.Status error_classNoAccess = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.ClassNotAccessible, false);
            error_classNoAccess.Name = "ClassNotAccessible";
            error_classNoAccess.Group = error_classNoAccess.ObjectID;
            error_classNoAccess.Message = "Class ID: {0} not accessible";
            AddDictionary(status_dict, error_classNoAccess.ObjectID);

            VELNENEX.Core.Status.Status error_userNotFound = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.UserNotFound, false);
            error_userNotFound.Name = "UserNotFound";
            error_userNotFound.Group = error_userNotFound.ObjectID;
            // The argument is wrapped in literal double quotes, so the user name guest gives:
            // User: "guest" not found.
            error_userNotFound.Message = "User: \"{0}\" not found";
            AddDictionary(status_dict, error_userNotFound.ObjectID);

            VELNENEX.Core.Status.Status error_invalidPassword = repository.create<VELNENEX.Core.Status.Status>(
                error_class.ObjectID, VELNENEX.Core.Status.ID.InvalidPassword, false);
            error_invalidPassword.Name = "InvalidPassword";
            error_invalidPassword.Group = error_invalidPassword.ObjectID;
            // InvalidPassword has no placeholder, so no user name is inserted.
            error_invalidPassword.Message = "Invalid Password";
            AddDictionary(status_dict, error_invalidPassword.ObjectID);

            // PasswordExpired is a warning, while InvalidPassword above is an error.
            VELNENEX.Core.Status.Status warning_passwordExpired = repository.create<VELNENEX.Core.Status.Status>(
                warning_class.ObjectID, VELNENEX.Core.Status.ID.PasswordExpired, false);
            warning_passwordExpired.Name = "PasswordExpired";
            warning_passwordExpired.Group = warning_passwordExpired.ObjectID;
            warning_passwordExpired.Message = "Password expired";
            AddDictionary(status_dict, warning_passwordExpired.ObjectID);

            // SavingDatabase and DatabaseSaved are the two informational messages, and neither
            // takes an argument.
            VELNENEX.Core.Status.Status information_savingDatabase = repository.create<VELNENEX.Core.Status.Status>(
                information_class.ObjectID, VELNENEX.Core.Status.ID.SavingDatabase, false);
            information_savingDatabase.Name = "SavingDatabase";
            information_savingDatabase.Group = information_savingDatabase.ObjectID;
            information_savingDatabase.Message = "Saving Database";
            AddDictionary(status_dict, information_savingDatabase.ObjectID);

            VELNENEX.Core.Status.Status information_databaseSaved = repository.create<VELNENEX.Core.Status.Status>(
                information_class.ObjectID, VELNENEX.Core.Status.ID.DatabaseSaved, false);
            information_databaseSaved.Name = "DatabaseSaved";
            information_databaseSaved.Group = information_databaseSaved.ObjectID;
            information_databaseSaved.Message = "Database saved";
            AddDictionary(status_dict, information_databaseSaved.ObjectID);

            VELNENEX.Core.Status.Status warning_fileLocked = repository.create<VELNENEX.Core.Status.Status>(
                warning_class.ObjectID, VELNENEX.Core.Status.ID.FileLocked, false);
            warning_fileLocked.Name = "FileLocked";
            warning_fileLocked.Group = warning_fileLocked.ObjectID;
            // The argument follows the colon, so a file named a.dat yields "File locked: a.dat".
            warning_fileLocked.Message = "File locked: {0}";
            AddDictionary(status_dict, warning_fileLocked.ObjectID);

            VELNENEX.Core.Status.Status warning_UnknownMessage = repository.create<VELNENEX.Core.Status.Status>(
                warning_class.ObjectID, VELNENEX.Core.Status.ID.UnknownMessage, false);
            warning_UnknownMessage.Name = "UnknownMessage";
            warning_UnknownMessage.Group = warning_UnknownMessage.ObjectID;
            // UnknownMessage likewise takes one argument after its colon.
            warning_UnknownMessage.Message = "UnknownMessage: {0}";
            AddDictionary(status_dict, warning_UnknownMessage.ObjectID);

        }
        #endregion

        #region Misc

        /// <summary>
        /// Defines the access-list variants, identifiers, action classes and their predefined
        /// actions, application classes, link classes, utility classes, styles, options, user info
        /// and database info. Every folder read here must already exist, so this runs after
        /// InitializeStandardDictionaries and InitializeResources.
        /// </summary>
        void InitializeUtilityObjects()
        {
            IRepository repository = this;

            // The main Classes folder, for classes filed as public, such as Application, Link and
            // the Option family.
            Dictionary classes_dict = repository.get<Dictionary>(Standard.ClassesDictionaryID);
            // The Internal class folder, which receives the ACL and Identifier variants,
            // Singleton, MemoryInfo, Connection and the Link subclasses.
            Dictionary classes_int = repository.get<Dictionary>(Standard.InternClassesDictionaryID);
            Dictionary types_dict = repository.get<Dictionary>(Standard.TypesDictionaryID);
            Dictionary typeclasses_dict = repository.get<Dictionary>(Standard.TypeClassesDictionaryID);

            // The Internal folder under Types, found by the same GUID literal
            // InitializeStandardDictionaries uses to create it. It receives the
            // Container<FieldReference> type below.
            Dictionary MiscTypes_dict = repository.get<Dictionary>(new ObjectID("F1CDB7E9-40CD-4B74-A6A6-27CD0BD42D1D"));
            // The Actions folder, with the same literal ID used when it is created. The predefined
            // Save and Compact actions go here.
            Dictionary actions_dict = repository.get<Dictionary>(new ObjectID("C6EAAFD0-270A-45D8-9063-B9F7A344F8F2"));
            // The Classes folder nested under Actions. It is a different folder from
            // Standard.ClassesDictionaryID, although both are named Classes.
            Dictionary classes_act = repository.get<Dictionary>(new ObjectID("023F54C5-96BD-46F1-9211-D643DE0CAE1B"));
            // Each ACL variant is a subclass of ACL whose only difference is a computed Name. For
            // a user root named "Admin" this variant would be named "Admin(R)".
            VELNENEX.Core.Types.ObjectType ReadOnlyACL = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.ACL._ClassID_R, false);
            // All four ACL variants derive directly from ACL, not from one another.
            ReadOnlyACL.BaseType = VELNENEX.Core.ACL._ClassID;
            ReadOnlyACL.Name = "ACL-R";
            ReadOnlyACL.Group = ReadOnlyACL.ObjectID;
            ((IContainerBase)ReadOnlyACL.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // Extend appends a new override element, so the one just added is always the last, at
            // Count - 1. Reading any other index would change an override defined earlier.
            VELNENEX.Core.ComplexOverride roaclOverride = ReadOnlyACL.Overrides[ReadOnlyACL.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            // BaseField is Object's Name field ID, so the override is attached to the Name field.
            roaclOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // The override expression is evaluated by the expression language and calls the
            // UserRoot intrinsic, which InitializeStandardFunctions registers on the Object class.
            roaclOverride.Expression = "UserRoot().Name+\"(R)\"";
            // The ACL variants and the Identifier variant are filed under the Internal class
            // folder.
            AddDictionary(classes_int, ReadOnlyACL.ObjectID);

            // The local variable is reused. The first variant has already been filed, so
            // reassigning it leaves that class intact.
            ReadOnlyACL = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.ACL._ClassID_R_World_R, false);
            ReadOnlyACL.BaseType = VELNENEX.Core.ACL._ClassID;
            ReadOnlyACL.Name = "ACL-R-World-R";
            ReadOnlyACL.Group = ReadOnlyACL.ObjectID;
            ((IContainerBase)ReadOnlyACL.Overrides).Extend(Standard.ComplexOverrideTypeID);
            roaclOverride = ReadOnlyACL.Overrides[ReadOnlyACL.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            roaclOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // For a user root named Admin this variant's Name becomes Admin(R)World(R).
            roaclOverride.Expression = "UserRoot().Name+\"(R)World(R)\"";
            AddDictionary(classes_int, ReadOnlyACL.ObjectID);

            VELNENEX.Core.Types.ObjectType ReadWriteACL = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.ACL._ClassID_RW, false);
            ReadWriteACL.BaseType = VELNENEX.Core.ACL._ClassID;
            ReadWriteACL.Name = "ACL-RW";
            ReadWriteACL.Group = ReadWriteACL.ObjectID;
            ((IContainerBase)ReadWriteACL.Overrides).Extend(Standard.ComplexOverrideTypeID);
            VELNENEX.Core.ComplexOverride rwaclOverride = ReadWriteACL.Overrides[ReadWriteACL.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            rwaclOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // For a user root named Admin the read-write variant is named Admin(RW).
            rwaclOverride.Expression = "UserRoot().Name+\"(RW)\"";
            AddDictionary(classes_int, ReadWriteACL.ObjectID);

            ReadWriteACL = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.ACL._ClassID_RW_World_R, false);
            ReadWriteACL.BaseType = VELNENEX.Core.ACL._ClassID;
            ReadWriteACL.Name = "ACL-RW-World-R";
            ReadWriteACL.Group = ReadWriteACL.ObjectID;
            ((IContainerBase)ReadWriteACL.Overrides).Extend(Standard.ComplexOverrideTypeID);
            rwaclOverride = ReadWriteACL.Overrides[ReadWriteACL.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            rwaclOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // For a user root named Admin this gives Admin(RW)World(R).
            rwaclOverride.Expression = "UserRoot().Name+\"(RW)World(R)\"";
            AddDictionary(classes_int, ReadWriteACL.ObjectID);

            // Identifier-Write derives from Identifier rather than ACL, but gets the same kind of
            // computed Name.
            VELNENEX.Core.Types.ObjectType rwIdentifier = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, Identifier._ClassID_Write, false);
            rwIdentifier.BaseType = Identifier._ClassID;
            rwIdentifier.Name = "Identifier-Write";
            rwIdentifier.Group = rwIdentifier.ObjectID;
            ((IContainerBase)rwIdentifier.Overrides).Extend(Standard.ComplexOverrideTypeID);
            VELNENEX.Core.ComplexOverride rwiOverride = rwIdentifier.Overrides[rwIdentifier.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            rwiOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // For a user root named Admin the name becomes Admin-Write.
            rwiOverride.Expression = "UserRoot().Name+\"-Write\"";
            AddDictionary(classes_int, rwIdentifier.ObjectID);

            // The variable action is reused for every class defined below, including classes that
            // are not actions. Each block must be complete before the next create replaces it.
            VELNENEX.Core.Types.ObjectType action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Actions.Action._ClassID, false);
            // Action is the root action class. Save, Compact and Purge name it as their BaseType,
            // and its Link field is inherited by all three.
            action._UnderlyingType = typeof(VELNENEX.Core.Actions.Action);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Action";
            action.Group = action.ObjectID;
            // The Link field is typed by the Action class ID, so it refers to another action
            // object.
            action.AddField("Link", typeof(ObjectID), VELNENEX.Core.Actions.Action._ClassID,
                null, VELNENEX.Core.Actions.Action._fieldID_Link);
            // Action and its subclasses are filed under the Classes folder nested in Actions.
            AddDictionary(classes_act, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.Actions.Save._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Actions.Save);
            // Save derives from Action and declares no fields of its own.
            action.BaseType = VELNENEX.Core.Actions.Action._ClassID;
            action.Name = "Save";
            action.Group = action.ObjectID;
            AddDictionary(classes_act, action.ObjectID);
            // The predefined Save action has a fixed ID and is filed under Actions, while its
            // class goes under the action Classes folder.
            VELNENEX.Core.Actions.Action saveAction = repository.create<VELNENEX.Core.Actions.Action>(
                VELNENEX.Core.Actions.Save._ClassID, new ObjectID("90F456D3-B176-47BD-BAA1-CABCE8ECD953"), false);
            // Named like its class. Only the ID and folder distinguish the instance from the
            // class.
            saveAction.Name = "Save";
            // Its Group is set to the Save class ID, not its own ID as elsewhere, so predefined
            // actions are grouped under their class.
            saveAction.Group = action.ObjectID;
            AddDictionary(actions_dict, saveAction.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Actions.Compact._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Actions.Compact);
            action.BaseType = VELNENEX.Core.Actions.Action._ClassID;
            action.Name = "Compact";
            action.Group = action.ObjectID;
            AddDictionary(classes_act, action.ObjectID);
            // Compact follows the same pattern as Save: the class first, then one predefined
            // action with a fixed ID.
            VELNENEX.Core.Actions.Action compactAction = repository.create<VELNENEX.Core.Actions.Action>(
                VELNENEX.Core.Actions.Compact._ClassID, new ObjectID("3366773F-3813-4675-935D-EAF8E75A58D7"), false);
            compactAction.Name = "Compact";
            // As with Save, Group is the class held in action at this point. These lines must stay
            // directly after the class is created, before action is reassigned.
            compactAction.Group = action.ObjectID;
            AddDictionary(actions_dict, compactAction.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Actions.Purge._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Actions.Purge);
            action.BaseType = VELNENEX.Core.Actions.Action._ClassID;
            action.Name = "Purge";
            action.Group = action.ObjectID;
            // Purge adds a single Int32 field, BeforeDays. Unlike Save and Compact, no predefined
            // Purge action is created here.
            action.AddField("BeforeDays", typeof(VELNENEX.Core.Types.Int32), Standard.Int32TypeID,
                null, VELNENEX.Core.Actions.Purge._fieldID_BeforeDays);
            AddDictionary(classes_act, action.ObjectID);

            // AlarmTimer derives from Object, not Action, although it is filed with the action
            // classes. Its Action field holds the action to run, typed by the Action class ID.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.Actions.AlarmTimer._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Actions.AlarmTimer);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "AlarmTimer";
            action.Group = action.ObjectID;
            // The AlarmTimer fields are Enabled, a TimeSpan Time, one Bool per weekday from Monday
            // to Sunday, and an Action reference.
            action.AddField("Enabled", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Enabled);
            action.AddField("Time", typeof(VELNENEX.Core.Types.TimeSpan), Standard.TimeSpanTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Time);
            action.AddField("Monday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Monday);
            action.AddField("Tuesday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Tuesday);
            action.AddField("Wednesday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Wednesday);
            action.AddField("Thursday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Thursday);
            action.AddField("Friday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Friday);
            action.AddField("Saturday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Saturday);
            action.AddField("Sunday", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Sunday);
            action.AddField("Action", typeof(ObjectID), VELNENEX.Core.Actions.Action._ClassID,
                null, VELNENEX.Core.Actions.AlarmTimer._fieldID_Action);

            AddDictionary(classes_act, action.ObjectID);

            // Singleton derives from Object and adds no fields. It only records its CLR type under
            // its class ID.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Singleton._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Singleton);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Singleton";
            action.Group = action.ObjectID;
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.MemoryInfo._ClassID, false);
            // MemoryInfo's sizes and counters are UInt64 fields. CacheEnabled is a Bool and
            // Intervall a TimeSpan.
            action._UnderlyingType = typeof(VELNENEX.Core.MemoryInfo);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "MemoryInfo";
            action.Group = action.ObjectID;
            action.AddField("CacheEnabled", typeof(VELNENEX.Core.Types.Bool), Standard.BoolTypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_CacheEnabled);
            action.AddField("PhysicalMemory", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_PhysicalMemory);
            action.AddField("PrivateMemorySize", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_PrivateMemorySize);
            action.AddField("AllocatedMemory", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_AllocatedMemory);
            action.AddField("UpperCacheThreshold", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_UpperCacheThreshold);
            action.AddField("LowerCacheThreshold", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_LowerCacheThreshold);
            action.AddField("Intervall", typeof(VELNENEX.Core.Types.TimeSpan), Standard.TimeSpanTypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_Intervall);
            action.AddField("TotalObjects", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_TotalObjects);
            action.AddField("WeakObjects", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_WeakObjects);
            action.AddField("WeakCollected", typeof(VELNENEX.Core.Types.UInt64), Standard.UInt64TypeID,
                null, VELNENEX.Core.MemoryInfo._fieldID_WeakCollected);
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Storage.Connection._ClassID, false);
            // Connection's User field refers to the User class created in
            // InitializeStandardObjects.
            action._UnderlyingType = typeof(VELNENEX.Core.Storage.Connection);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Connection";
            action.Group = action.ObjectID;
            action.AddField("User", typeof(ObjectID), VELNENEX.Core.User._ClassID,
                null, VELNENEX.Core.Storage.Connection._fieldID_User);
            // Source and SourceName are plain string fields.
            action.AddField("Source", typeof(string), Standard.StringTypeID,
                null, VELNENEX.Core.Storage.Connection._fieldID_Source);
            action.AddField("SourceName", typeof(string), Standard.StringTypeID,
                null, VELNENEX.Core.Storage.Connection._fieldID_SourceName);
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // The Connection class gets a Name override evaluated by ToString(), so a connection's
            // displayed name is always computed rather than stored.
            VELNENEX.Core.ComplexOverride override1 = action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            override1.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // ToString() has no receiver and is the Object intrinsic registered later in
            // InitializeStandardFunctions. Here the expression is only stored as text.
            override1.Expression = "ToString()";
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                           VELNENEX.Core.ConnectionManager._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.ConnectionManager);
            // ConnectionManager derives from Dictionary, so it has the Objects container of a
            // folder.
            action.BaseType = Standard.DictionaryClassID;
            action.Name = "ConnectionManager";
            action.Group = action.ObjectID;
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Application._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Application);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Application";
            action.Group = action.ObjectID;
            // Root refers to a Dictionary and User to a User object. Both are declared with the
            // CLR type ObjectID, so they hold references.
            action.AddField("Root", typeof(ObjectID), Standard.DictionaryClassID,
                null, VELNENEX.Core.Application._fieldID_Root);
            action.AddField("User", typeof(ObjectID), VELNENEX.Core.User._ClassID,
                null, VELNENEX.Core.Application._fieldID_User);
            // Application is filed under the public Classes folder, while its Service, Server and
            // Standalone subclasses go under Internal.
            AddDictionary(classes_dict, VELNENEX.Core.Application._ClassID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                           VELNENEX.Core.ServiceApplication._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.ServiceApplication);
            // ServiceApplication derives from Application. ServerApplication below derives from
            // ServiceApplication, two levels below Application.
            action.BaseType = VELNENEX.Core.Application._ClassID;
            action.Name = "ServiceApplication";
            action.Group = action.ObjectID;
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                           VELNENEX.Core.ServerApplication._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.ServerApplication);
            action.BaseType = VELNENEX.Core.ServiceApplication._ClassID;
            action.Name = "ServerApplication";
            action.Group = action.ObjectID;
            AddDictionary(classes_int, action.ObjectID);

            // StandaloneApplication and BatchApplication both derive directly from Application.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.StandaloneApplication._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.StandaloneApplication);
            action.BaseType = VELNENEX.Core.Application._ClassID;
            action.Name = "StandaloneApplication";
            action.Group = action.ObjectID;
            // Filed by the constant ID instead of action.ObjectID. The two are equal, because that
            // constant was passed to create.
            AddDictionary(classes_int, VELNENEX.Core.StandaloneApplication._ClassID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Setup.BatchApplication._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Setup.BatchApplication);
            action.BaseType = VELNENEX.Core.Application._ClassID;
            action.Name = "BatchApplication";
            action.Group = action.ObjectID;
            AddDictionary(classes_int, VELNENEX.Core.Setup.BatchApplication._ClassID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                           Standard.LinkClassID, false);
            // Link holds a single Reference to any object. InitializeACL creates the DefaultACL
            // link from this class.
            action._UnderlyingType = typeof(VELNENEX.Core.Link);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Link";
            action.Group = action.ObjectID;
            // AddField returns the field definition, which is stored in a static member of Link
            // and so is shared by the whole process.
            VELNENEX.Core.Link._field_Reference = action.AddField("Reference", typeof(ObjectID), Standard.ObjectClassID,
                null, VELNENEX.Core.Link._fieldID_Reference);
            // Link goes to the public Classes folder, while its Internal-Link and Connections-Link
            // subclasses go under Internal.
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID, 
                VELNENEX.Core.InternalLink._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.InternalLink);
            action.BaseType = Standard.LinkClassID;
            action.Name = "Internal-Link";
            action.Group = action.ObjectID;
            // AddIntrinsic on the class adds the Internal() function to this class only, and the
            // override below uses it.
            action.AddIntrinsic("Internal", Standard.DictionaryClassID);
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // Two overrides are appended to this class. Each is read as the last element right
            // after its own Extend, so every Extend and its read must stay paired.
            VELNENEX.Core.ComplexOverride ilNameOverride = 
                action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            ilNameOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // Init sets the starting value of Name when an object of this class is created. Here
            // it is the string literal "Internal", quoted so the expression evaluates to a string.
            ilNameOverride.Init = "\"Internal\"";
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // This is the second override, the new last element after the Extend call above.
            VELNENEX.Core.ComplexOverride il1Override =
                action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            // A second override on a base field given by a fixed GUID; its value is computed by
            // the Internal() intrinsic declared above.
            il1Override.BaseField = new System.Guid("7D51A693-822F-4470-8AC6-1BD332743E95");
            // The expression calls the Internal() intrinsic without a receiver. That intrinsic was
            // added to this class a few lines earlier.
            il1Override.Expression = "Internal()";
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID, 
                VELNENEX.Core.ConnectionsLink._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.ConnectionsLink);
            action.BaseType = Standard.LinkClassID;
            action.Name = "Connections-Link";
            action.Group = action.ObjectID;
            // Same pattern as Internal-Link: a Connections() intrinsic, a Name initialised to
            // "Connections", and the same fixed base field computed by Connections().
            action.AddIntrinsic("Connections", Standard.DictionaryClassID);
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            VELNENEX.Core.ComplexOverride collNameOverride =
                action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            collNameOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // The Init text is a quoted literal, so it is the string Connections, not a call to
            // the Connections() intrinsic.
            collNameOverride.Init = "\"Connections\"";
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // The variable is reused for the second override. By then the first override has been
            // fully set, so overwriting the local variable does not change it.
            collNameOverride = action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            collNameOverride.BaseField = new System.Guid("7D51A693-822F-4470-8AC6-1BD332743E95");
            collNameOverride.Expression = "Connections()";
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.CopyCollection._ClassID, false);
            // CopyCollection derives from Link, so it inherits the Reference field that its Name
            // override below reads.
            action._UnderlyingType = typeof(VELNENEX.Core.CopyCollection);
            action.BaseType = Standard.LinkClassID;
            action.Name = "CopyCollection";
            action.Group = action.ObjectID;
            // Fields declared with a null CLR type get their type only from the type ID given.
            VELNENEX.Core.CopyCollection._field_Groups = action.AddField("Groups", (System.Type)null, Standard.ContainerObjectTypeTypeID,
                null, VELNENEX.Core.CopyCollection._fieldID_Groups);
            ((IContainerBase)action.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // Only one override is appended for this class, so it is the sole element added here.
            VELNENEX.Core.ComplexOverride override3 =
                action.Overrides[action.Overrides.Count - 1] as VELNENEX.Core.ComplexOverride;
            override3.BaseField = VELNENEX.Core.Object._fieldID_Name;
            // The copy's name is derived from the referenced object. A reference named "Report"
            // gives "Report (Copy)".
            override3.Expression = "Reference.Name+\" (Copy)\"";
            AddDictionary(classes_int, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.TextObject._ClassID, false);
            // TextObject keeps its text in a string field. TextFile below keeps its Data as a
            // Blob.
            action._UnderlyingType = typeof(VELNENEX.Core.TextObject);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "TextObject";
            action.Group = action.ObjectID;
            // Stored in a static member of TextObject, like the other _field_ assignments in this
            // method.
            VELNENEX.Core.TextObject._field_MultilineText = action.AddField("MultilineText", typeof(string),
                Standard.StringTypeID, null, VELNENEX.Core.TextObject._fieldID_MultilineText);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.TextFile._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.TextFile);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "TextFile";
            action.Group = action.ObjectID;
            // BlobData is the CLR type used with BlobTypeID fields here, as it is for Image.Data.
            VELNENEX.Core.TextFile._field_Data = action.AddField("Data", typeof(VELNENEX.Core.Types.Blob.BlobData),
                Standard.BlobTypeID, null, VELNENEX.Core.TextFile._fieldID_Data);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Clipboard._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Clipboard);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Clipboard";
            action.Group = action.ObjectID;
            // The Clipboard fields are Append as a Bool, Objects as a container of object IDs, and
            // CmplxFields as a container of ComplexField definitions. All of them give a null CLR
            // type.
            VELNENEX.Core.Clipboard._field_Append = action.AddField("Append", (System.Type)null, Standard.BoolTypeID,
                null, VELNENEX.Core.Clipboard._fieldID_Append);
            VELNENEX.Core.Clipboard._field_Objects = action.AddField("Objects", (System.Type)null, Standard.ContainerObjectTypeTypeID,
                null, VELNENEX.Core.Clipboard._fieldID_Objects);
            VELNENEX.Core.Clipboard._field_CmplxFields = action.AddField("CmplxFields", (System.Type)null,
                Standard.ArrayComplexFieldTypeTypeID, null, VELNENEX.Core.Clipboard._fieldID_CmplxFields);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Counter._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Counter);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Counter";
            action.Group = action.ObjectID;
            // Index is an Int32 and LastTime a DateTime. LastObject and LockObject are typed by
            // Standard.ObjectTypeID.
            Counter._field_Index = action.AddField("Index", (System.Type)null, Standard.Int32TypeID,
                null, VELNENEX.Core.Counter._fieldID_Index);
            VELNENEX.Core.Counter._field_LastTime = action.AddField("LastTime", (System.Type)null,
                Standard.DateTimeTypeID, null, VELNENEX.Core.Counter._fieldID_LastTime);
            VELNENEX.Core.Counter._field_LastObject = action.AddField("LastObject", (System.Type)null, Standard.ObjectTypeID,
                null, VELNENEX.Core.Counter._fieldID_LastObject);
            VELNENEX.Core.Counter._field_LockObject = action.AddField("LockObject", (System.Type)null, Standard.ObjectTypeID,
                null, VELNENEX.Core.Counter._fieldID_LockObject);
            AddDictionary(classes_dict, action.ObjectID);

            // Image uses the ImageClassID constant from Standard rather than a constant on the
            // Image class.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID, Standard.ImageClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Image);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Image";
            action.Group = action.ObjectID;
            // The Data field has the same Blob shape as TextFile.Data, but its own field ID.
            VELNENEX.Core.Image._field_Data = action.AddField("Data", typeof(VELNENEX.Core.Types.Blob.BlobData), Standard.BlobTypeID,
                null, VELNENEX.Core.Image._fieldID_Data);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.MimeConverter._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.MimeConverter);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "MimeConverter";
            action.Group = action.ObjectID;
            // MimeConverter declares a class-level Convert intrinsic that takes a Blob named
            // Source and returns a Blob. It declares no data fields.
            action.AddIntrinsic("Convert", Standard.BlobTypeID, "Source", Standard.BlobTypeID);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                Standard.ClassFieldIDClassID, false);
            // ClassFieldID derives from the ID class, as FieldID and OverrideFieldID do in
            // InitializeStandardObjects.
            action._UnderlyingType = typeof(VELNENEX.Core.Types.ClassFieldID);
            action.BaseType = Standard.IDClassID;
            action.Name = "ClassFieldID";
            action.Group = action.ObjectID;
            AddDictionary(classes_dict, action.ObjectID);
            // The ClassFieldID class is paired with one type object of that class, filed under
            // Types. Classes and types are kept in separate folders throughout.
            Core.Types.Type classFieldID_Type = repository.create<VELNENEX.Core.Types.Type>(action.ObjectID,
                Standard.ClassFieldIDTypeID, false);
            // The type object carries the same name as its class and is filed separately under
            // Types.
            classFieldID_Type.Name = "ClassFieldID";
            classFieldID_Type.Group = classFieldID_Type.ObjectID;
            AddDictionary(types_dict, classFieldID_Type.ObjectID);

            VELNENEX.Core.Types.ObjectType fieldreference = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Types.FieldReference._ClassID, false);
            fieldreference._UnderlyingType = typeof(VELNENEX.Core.Types.FieldReference);
            // FieldReference derives from the Type class, so its instances are types. That is why
            // the class goes under TypeClasses.
            fieldreference.BaseType = Standard.TypeClassID;
            fieldreference.Name = "FieldReference";
            fieldreference.Group = fieldreference.ObjectID;
            AddDictionary(typeclasses_dict, fieldreference.ObjectID);
            // The type object is created with the FieldReference class as its class, and with
            // FieldReference._TypeID as its ID.
            Core.Types.Type fieldreference_Type = repository.create<VELNENEX.Core.Types.Type>(fieldreference.ObjectID,
                Core.Types.FieldReference._TypeID, false);
            fieldreference_Type.Name = "FieldReference";
            // The type takes PrebuiltType from its underlying CLR type's short Name, while the
            // classes use FullName.
            fieldreference_Type.PrebuiltType = fieldreference_Type._UnderlyingType.Name;
            fieldreference_Type.Group = fieldreference_Type.ObjectID;
            AddDictionary(types_dict, fieldreference_Type.ObjectID);


            // A container type of FieldReference elements. FieldCatalog's Fields field below uses
            // it, so it must be created first.
            VELNENEX.Core.Types.Container fieldcatalog_container = repository.create<VELNENEX.Core.Types.Container>(
                Standard.ArrayClassID, new ObjectID("7B484ACF-1D13-444A-A1AC-9D4B5D6AF5FE"),
                false);
            // Named after its component, following the Container<...> naming of the bootstrap
            // containers.
            fieldcatalog_container.Name = "Container<FieldReference>";
            fieldcatalog_container.Group = fieldcatalog_container.ObjectID;
            // ComponentType is the FieldReference type ID, not its class ID, so the elements are
            // FieldReference values.
            fieldcatalog_container.ComponentType = VELNENEX.Core.Types.FieldReference._TypeID;
            // Filed under Types/Internal with the other internal container types.
            AddDictionary(MiscTypes_dict, fieldcatalog_container.ObjectID);


            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.FieldCatalog._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.FieldCatalog);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "FieldCatalog";
            action.Group = action.ObjectID;
            // The field's CLR type is taken from the container just created, so this line depends
            // on that container having an underlying type by now.
            action.AddField("Fields", fieldcatalog_container._UnderlyingType, fieldcatalog_container.ObjectID,
                null, VELNENEX.Core.FieldCatalog._fieldID_Fields);
            AddDictionary(classes_dict, action.ObjectID);

            // Style has no underlying CLR type set, unlike the other classes here.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                Standard.StyleClassID, false);
            // Style derives from Object and declares no fields.
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Style";
            action.Group = action.ObjectID;
            AddDictionary(classes_dict, action.ObjectID);

            // The one predefined style, filed in Styles under Configuration. Styles must already
            // exist from InitializeStandardDictionaries.
            VELNENEX.Core.Object standard_style = repository.create<VELNENEX.Core.Object>(
                Standard.StyleClassID, Standard.StandardStyleID, false);
            standard_style.Name = "Standard";
            standard_style.Group = standard_style.ObjectID;
            // The Styles folder is looked up here, just before use, rather than at the top of the
            // method.
            Dictionary styles_dict = repository.get<Dictionary>(Standard.StylesDictionaryID);
            AddDictionary(styles_dict, standard_style.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Option._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.Option);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "Option";
            action.Group = action.ObjectID;
            // MenuText and Dialog are declared on Option itself, so every Option subclass below
            // inherits them.
            VELNENEX.Core.Option._field_MenuText = action.AddField(
                "MenuText", typeof(string), Standard.StringTypeID, null, VELNENEX.Core.Option._fieldID_MenuText);
            VELNENEX.Core.Option._field_Dialog = action.AddField(
                "Dialog", typeof(ObjectID), Standard.ObjectClassID, null, VELNENEX.Core.Option._fieldID_Dialog);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionBool._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionBool);
            // Each Option subclass adds only its own value field: Checked for OptionBool and Value
            // for the others.
            action.BaseType = VELNENEX.Core.Option._ClassID;
            action.Name = "OptionBool";
            action.Group = action.ObjectID;
            VELNENEX.Core.OptionBool._field_Checked = action.AddField("Checked", typeof(bool), Standard.BoolTypeID,
                null, VELNENEX.Core.OptionBool._fieldID_Checked);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionID._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionID);
            action.BaseType = VELNENEX.Core.Option._ClassID;
            action.Name = "OptionID";
            action.Group = action.ObjectID;
            // OptionID.Value holds an object reference, typed by the Object class.
            VELNENEX.Core.OptionID._field_Value = action.AddField("Value", typeof(ObjectID), Standard.ObjectClassID,
                null, VELNENEX.Core.OptionID._fieldID_Value);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionString._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionString);
            action.BaseType = VELNENEX.Core.Option._ClassID;
            action.Name = "OptionString";
            action.Group = action.ObjectID;
            // OptionString's Value field is a plain string.
            VELNENEX.Core.OptionString._field_Value = action.AddField("Value", typeof(string), Standard.StringTypeID,
                null, VELNENEX.Core.OptionString._fieldID_Value);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionInt32._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionInt32);
            action.BaseType = VELNENEX.Core.Option._ClassID;
            action.Name = "OptionInt32";
            action.Group = action.ObjectID;
            // The Value field of OptionInt32 is also the Value of OptionIntUpDown, which adds
            // nothing of its own.
            VELNENEX.Core.OptionInt32._field_Value = action.AddField("Value", typeof(int), Standard.Int32TypeID,
                null, VELNENEX.Core.OptionInt32._fieldID_Value);
            AddDictionary(classes_dict, action.ObjectID);

            // OptionIntUpDown derives from OptionInt32 and adds no fields, so it reuses the
            // inherited Value.
            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionIntUpDown._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionIntUpDown);
            action.BaseType = VELNENEX.Core.OptionInt32._ClassID;
            action.Name = "OptionIntUpDown";
            action.Group = action.ObjectID;
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.OptionFloat._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.OptionFloat);
            action.BaseType = VELNENEX.Core.Option._ClassID;
            action.Name = "OptionFloat";
            action.Group = action.ObjectID;
            // OptionFloat's Value uses the CLR type float and FloatTypeID.
            VELNENEX.Core.OptionFloat._field_Value = action.AddField("Value", typeof(float), Standard.FloatTypeID,
                null, VELNENEX.Core.OptionFloat._fieldID_Value);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.UserInfo._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.UserInfo);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "UserInfo";
            action.Group = action.ObjectID;
            // The UserInfo fields pass a null CLR type, so they are described only by the String,
            // DateTime and Bool type IDs.
            VELNENEX.Core.UserInfo._field_UserName = action.AddField("UserName", (System.Type)null,
                Standard.StringTypeID, null, VELNENEX.Core.UserInfo._fieldID_UserName);
            VELNENEX.Core.UserInfo._field_LoggedIn = action.AddField("LoggedIn", (System.Type)null,
                Standard.DateTimeTypeID, null, VELNENEX.Core.UserInfo._fieldID_LoggedIn);
            VELNENEX.Core.UserInfo._field_Active = action.AddField("Active", (System.Type)null, Standard.BoolTypeID,
                null, VELNENEX.Core.UserInfo._fieldID_Active);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                            VELNENEX.Core.DatabaseInfo._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.DatabaseInfo);
            action.BaseType = Standard.ObjectClassID;
            action.Name = "DatabaseInfo";
            action.Group = action.ObjectID;
            // DatabaseInfo's four fields also pass null CLR types. This is the class that the
            // Application DatabaseInfo intrinsic returns.
            action.AddField("ProductVersion", (System.Type)null, Standard.StringTypeID,
                null, VELNENEX.Core.DatabaseInfo._fieldID_ProductVersion);
            action.AddField("Product", (System.Type)null, Standard.StringTypeID,
                null, VELNENEX.Core.DatabaseInfo._fieldID_Product);
            action.AddField("DatabaseID", (System.Type)null, Standard.StringTypeID,
                null, VELNENEX.Core.DatabaseInfo._fieldID_DatabaseID);
            action.AddField("DatabaseCreationDate", (System.Type)null, Standard.DateTimeTypeID,
                null, VELNENEX.Core.DatabaseInfo._fieldID_DatabaseCreationDate);
            AddDictionary(classes_dict, action.ObjectID);

            action = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.ImportOABase._ClassID, false);
            action._UnderlyingType = typeof(VELNENEX.Core.ImportOABase);
            // ImportOABase sets PrebuiltType before BaseType, unlike most classes, but assigns the
            // same properties.
            action.PrebuiltType = action._UnderlyingType.FullName;
            action.BaseType = Standard.ObjectClassID;
            action.Name = "ImportOABase";
            action.Group = action.ObjectID;
            // BaseClass is typed by Standard.ObjectTypeID, so it refers to a class object.
            action.AddField("BaseClass", (System.Type)null,
                Standard.ObjectTypeID, null, ImportOABase._fieldID_BaseClass);
            // This call files the class. InitializeStandardDictionaries also lists
            // ImportOABase._ClassID, but that runs before the class exists, so AddDictionary skips
            // it there.
            AddDictionary(classes_dict, action.ObjectID);
        }

        /// <summary>
        /// Builds the resource catalogue: Identity, the Value base class, a KeyValue complex type
        /// with its container, Component with a Resources container, and one Value subclass per
        /// value kind, each adding a single Value field of that kind.
        /// </summary>
        void InitializeResources()
        {
            IRepository repository = this;
            Dictionary types_dict = repository.get<Dictionary>(Standard.TypesDictionaryID);
            // The Resource folder and each of its sub-folders are found by literal GUIDs that
            // match the ones InitializeStandardDictionaries creates them with.
            Dictionary ResourceDict = repository.get<Dictionary>(new ObjectID("D518A35D-AA72-4D23-B2CD-BD252EAA0725"));
            Dictionary ResourceClassesDict = repository.get<Dictionary>(new ObjectID("31B5C741-2618-4A20-923A-70EAB794A1B1"));
            Dictionary ResourceTypesDict = repository.get<Dictionary>(new ObjectID("2B34B269-2EBE-48CA-81EB-0F6898EB19BD"));
            Dictionary ResourceValuesDict = repository.get<Dictionary>(new ObjectID("945AA449-486D-4B58-B717-68D2ECB09CFC"));
            Dictionary ResourceIdentitiesDict = repository.get<Dictionary>(new ObjectID("CCA282DA-4843-4499-B21F-AB3B8903F6F5"));

            // Identity, Value and Component are filed under Resource/Classes. The typed value
            // classes go under Resource/Values.
            VELNENEX.Core.Types.ObjectType identityClass = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Resource.Identity._ClassID, false);
            identityClass._UnderlyingType = typeof(VELNENEX.Core.Resource.Identity);
            identityClass.BaseType = Standard.ObjectClassID;
            identityClass.Name = "Identity";
            identityClass.Group = identityClass.ObjectID;
            AddDictionary(ResourceClassesDict, identityClass.ObjectID);

            VELNENEX.Core.Types.ObjectType valueClass = repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID,
                VELNENEX.Core.Resource.Value._ClassID, false);
            valueClass._UnderlyingType = typeof(VELNENEX.Core.Resource.Value);
            // Value is the common base of the twelve typed value classes created below, from
            // Int32Value to TimeSpanValue.
            valueClass.BaseType = Standard.ObjectClassID;
            valueClass.Name = "Value";
            valueClass.Group = valueClass.ObjectID;
            AddDictionary(ResourceClassesDict, valueClass.ObjectID);

            // The base type is explicitly null: this KeyValue is a stand-alone complex type, not
            // derived from Object, which is why it is filed under Types rather than a class
            // folder.
            VELNENEX.Core.Types.ComplexType RCKeyValuePairType = repository.create<VELNENEX.Core.Types.ComplexType>(
                Standard.ComplexTypeID, VELNENEX.Core.Types.KeyValue._ClassID, false);
            RCKeyValuePairType._UnderlyingType = typeof(VELNENEX.Core.Types.KeyValue);
            RCKeyValuePairType.BaseType = ObjectID.Null;
            RCKeyValuePairType.Name = "KeyValue<Object,Object>";
            RCKeyValuePairType.Group = RCKeyValuePairType.ObjectID;
            // Key and Value are both typed by the Object class, with Core.Object as the CLR type.
            RCKeyValuePairType.AddField("Key", typeof(VELNENEX.Core.Object), Standard.ObjectClassID, null, VELNENEX.Core.Types.KeyValue._fieldID_Key);
            RCKeyValuePairType.AddField("Value", typeof(VELNENEX.Core.Object), Standard.ObjectClassID, null, VELNENEX.Core.Types.KeyValue._fieldID_Value);
            AddDictionary(types_dict, RCKeyValuePairType.ObjectID);

            // A container type instance created with the Container class as its class. Its
            // elements are KeyValue pairs.
            VELNENEX.Core.Types.Container RCContainerType = repository.create<VELNENEX.Core.Types.Container>(Standard.ArrayClassID,
                new ObjectID("1AE4D5E6-7317-465C-9D8C-66FD061CEBF6"), false);
            RCContainerType.Name = "Container<KeyValue>";
            RCContainerType.Group = RCContainerType.ObjectID;
            // ComponentType points at the KeyValue complex type just created, so that type has to
            // be built first.
            RCContainerType.ComponentType = RCKeyValuePairType.ObjectID;
            // The container goes under Resource/Types, while KeyValue itself went under the main
            // Types folder.
            AddDictionary(ResourceTypesDict, RCContainerType.ObjectID);


            VELNENEX.Core.Types.ObjectType resourceComponentClass =
                repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID, VELNENEX.Core.Resource.Component._ClassID, false);
            resourceComponentClass._UnderlyingType = typeof(VELNENEX.Core.Resource.Component);
            resourceComponentClass.BaseType = Standard.ObjectClassID;
            resourceComponentClass.Name = "Component";
            resourceComponentClass.Group = resourceComponentClass.ObjectID;
            // This AddField overload takes only a type ID and a field ID, so the field's CLR type
            // is not given here.
            resourceComponentClass.AddField("Resources", RCContainerType.ObjectID, VELNENEX.Core.Resource.Component._fieldID_Resources);
            AddDictionary(ResourceClassesDict, resourceComponentClass.ObjectID);

            // Each value class derives from Value and declares a single field named Value, typed
            // by the matching standard type ID.
            VELNENEX.Core.Types.ObjectType rInt32Class = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.Int32Value._ClassID, false);
            rInt32Class._UnderlyingType = typeof(VELNENEX.Core.Resource.Int32Value);
            rInt32Class.BaseType = valueClass.ObjectID;
            rInt32Class.Name = "Int32Value";
            rInt32Class.Group = rInt32Class.ObjectID;
            // The three-argument AddField gives the name, type ID and field ID, with no CLR type.
            rInt32Class.AddField("Value", Standard.Int32TypeID, Core.Resource.Int32Value._fieldID_Value);
            AddDictionary(ResourceValuesDict, rInt32Class.ObjectID);

            // The variable rInt32Class is reused for the Int64, UInt32 and UInt64 value classes.
            rInt32Class = repository.create<VELNENEX.Core.Types.ObjectType>(
                            Standard.ObjectTypeID, VELNENEX.Core.Resource.Int64Value._ClassID, false);
            rInt32Class._UnderlyingType = typeof(VELNENEX.Core.Resource.Int64Value);
            rInt32Class.BaseType = valueClass.ObjectID;
            rInt32Class.Name = "Int64Value";
            rInt32Class.Group = rInt32Class.ObjectID;
            // Int64Value, UInt32Value and UInt64Value follow the Int32Value block line for line,
            // changing only the CLR type, name, type ID and field ID.
            rInt32Class.AddField("Value", Standard.Int64TypeID, Core.Resource.Int64Value._fieldID_Value);
            AddDictionary(ResourceValuesDict, rInt32Class.ObjectID);

            rInt32Class = repository.create<VELNENEX.Core.Types.ObjectType>(
                            Standard.ObjectTypeID, VELNENEX.Core.Resource.UInt32Value._ClassID, false);
            rInt32Class._UnderlyingType = typeof(VELNENEX.Core.Resource.UInt32Value);
            rInt32Class.BaseType = valueClass.ObjectID;
            rInt32Class.Name = "UInt32Value";
            rInt32Class.Group = rInt32Class.ObjectID;
            rInt32Class.AddField("Value", Standard.UInt32TypeID, VELNENEX.Core.Resource.UInt32Value._fieldID_Value);
            AddDictionary(ResourceValuesDict, rInt32Class.ObjectID);

            rInt32Class = repository.create<VELNENEX.Core.Types.ObjectType>(
                            Standard.ObjectTypeID, VELNENEX.Core.Resource.UInt64Value._ClassID, false);
            rInt32Class._UnderlyingType = typeof(VELNENEX.Core.Resource.UInt64Value);
            rInt32Class.BaseType = valueClass.ObjectID;
            rInt32Class.Name = "UInt64Value";
            rInt32Class.Group = rInt32Class.ObjectID;
            rInt32Class.AddField("Value", Standard.UInt64TypeID, VELNENEX.Core.Resource.UInt64Value._fieldID_Value);
            AddDictionary(ResourceValuesDict, rInt32Class.ObjectID);

            // rFloatValue is reused in the same way for DoubleValue.
            VELNENEX.Core.Types.ObjectType rFloatValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.FloatValue._ClassID, false);
            rFloatValue._UnderlyingType = typeof(VELNENEX.Core.Resource.FloatValue);
            rFloatValue.BaseType = valueClass.ObjectID;
            rFloatValue.Name = "FloatValue";
            rFloatValue.Group = rFloatValue.ObjectID;
            rFloatValue.AddField("Value", Standard.FloatTypeID, Core.Resource.FloatValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rFloatValue.ObjectID);

            rFloatValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                            Standard.ObjectTypeID, VELNENEX.Core.Resource.DoubleValue._ClassID, false);
            rFloatValue._UnderlyingType = typeof(VELNENEX.Core.Resource.DoubleValue);
            rFloatValue.BaseType = valueClass.ObjectID;
            rFloatValue.Name = "DoubleValue";
            rFloatValue.Group = rFloatValue.ObjectID;
            rFloatValue.AddField("Value", Standard.DoubleTypeID, Core.Resource.DoubleValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rFloatValue.ObjectID);

            VELNENEX.Core.Types.ObjectType rBoolValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.BoolValue._ClassID, false);
            rBoolValue._UnderlyingType = typeof(VELNENEX.Core.Resource.BoolValue);
            rBoolValue.BaseType = valueClass.ObjectID;
            rBoolValue.Name = "BoolValue";
            rBoolValue.Group = rBoolValue.ObjectID;
            // BoolValue's Value field is typed by BoolTypeID.
            rBoolValue.AddField("Value", Standard.BoolTypeID, Core.Resource.BoolValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rBoolValue.ObjectID);

            VELNENEX.Core.Types.ObjectType rStringClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.StringValue._ClassID, false);
            rStringClass._UnderlyingType = typeof(VELNENEX.Core.Resource.StringValue);
            rStringClass.BaseType = valueClass.ObjectID;
            rStringClass.Name = "StringValue";
            rStringClass.Group = rStringClass.ObjectID;
            // StringValue's Value is typed by StringTypeID.
            rStringClass.AddField("Value", Standard.StringTypeID, Core.Resource.StringValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rStringClass.ObjectID);

            VELNENEX.Core.Types.ObjectType rBlobValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.BlobValue._ClassID, false);
            rBlobValue._UnderlyingType = typeof(VELNENEX.Core.Resource.BlobValue);
            rBlobValue.BaseType = valueClass.ObjectID;
            rBlobValue.Name = "BlobValue";
            rBlobValue.Group = rBlobValue.ObjectID;
            // BlobValue's Value is typed by BlobTypeID.
            rBlobValue.AddField("Value", Standard.BlobTypeID, VELNENEX.Core.Resource.BlobValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rBlobValue.ObjectID);

            VELNENEX.Core.Types.ObjectType rContainerClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.ContainerValue._ClassID, false);
            rContainerClass._UnderlyingType = typeof(VELNENEX.Core.Resource.ContainerValue);
            rContainerClass.BaseType = valueClass.ObjectID;
            rContainerClass.Name = "ContainerValue";
            rContainerClass.Group = rContainerClass.ObjectID;
            // ContainerValue's Value is typed by the Container<Object> type, so it holds object
            // IDs.
            rContainerClass.AddField("Value", Standard.ContainerObjectTypeTypeID, VELNENEX.Core.Resource.ContainerValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rContainerClass.ObjectID);

            VELNENEX.Core.Types.ObjectType rDateTimeValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.DateTimeValue._ClassID, false);
            rDateTimeValue._UnderlyingType = typeof(VELNENEX.Core.Resource.DateTimeValue);
            rDateTimeValue.BaseType = valueClass.ObjectID;
            rDateTimeValue.Name = "DateTimeValue";
            rDateTimeValue.Group = rDateTimeValue.ObjectID;
            rDateTimeValue.AddField("Value", Standard.DateTimeTypeID, VELNENEX.Core.Resource.DateTimeValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rDateTimeValue.ObjectID);

            VELNENEX.Core.Types.ObjectType rTimeSpanValue = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Resource.TimeSpanValue._ClassID, false);
            rTimeSpanValue._UnderlyingType = typeof(VELNENEX.Core.Resource.TimeSpanValue);
            rTimeSpanValue.BaseType = valueClass.ObjectID;
            rTimeSpanValue.Name = "TimeSpanValue";
            rTimeSpanValue.Group = rTimeSpanValue.ObjectID;
            // TimeSpanValue is the last value class. After this line all twelve are filed in
            // Resource/Values.
            rTimeSpanValue.AddField("Value", Standard.TimeSpanTypeID, VELNENEX.Core.Resource.TimeSpanValue._fieldID_Value);
            AddDictionary(ResourceValuesDict, rTimeSpanValue.ObjectID);
        }

        /// <summary>
        /// Creates the predefined field catalogue DefaultCopyExcludes in the Data folder. It
        /// depends on the FieldCatalog class and the FieldReference type from
        /// InitializeUtilityObjects, so it must run after that.
        /// </summary>
        void InitializeData()
        {
            IRepository repository = this;
            // The Data folder, found by the literal GUID with which InitializeStandardDictionaries
            // creates it.
            Dictionary DataDict = repository.get<Dictionary>(new ObjectID("6DDE5323-D51A-40D0-91E7-7ABB8A341272"));
            // DefaultCopyExcludes is an instance of the FieldCatalog class, so its Fields
            // container uses the Container<FieldReference> type defined for that class.
            VELNENEX.Core.FieldCatalog defaultCopyExcludes = repository.create<VELNENEX.Core.FieldCatalog>(
                VELNENEX.Core.FieldCatalog._ClassID, new ObjectID("D9A30E35-8204-475F-A833-361AEA90A079"), false);
            // Extend appends one new FieldReference element, left at its default values, so the
            // catalogue starts with a single entry.
            defaultCopyExcludes.Name = "DefaultCopyExcludes";
            ((IContainerBase)defaultCopyExcludes.Fields).Extend(VELNENEX.Core.Types.FieldReference._TypeID);
            // Group is set after the Extend. Both only need to happen before AddDictionary, which
            // checks Group.
            defaultCopyExcludes.Group = defaultCopyExcludes.ObjectID;
            AddDictionary(DataDict, defaultCopyExcludes.ObjectID);
        }
        #endregion

        #region ACL
        /// <summary>
        /// Creates the World(R) and World(RW) access lists, a DefaultACL link, two Rights objects,
        /// and then gives every local object without an ACL the default one. It must run after
        /// every other catalogue object is created, or later objects would be left without an ACL.
        /// </summary>
        private void InitializeACL()
        {
            IRepository repository = this;
            // The Authorization folder, which already holds the World identifier filed in
            // InitializeStandardDictionaries.
            Dictionary auth_dict = repository.get<Dictionary>(Standard.AuthDictionaryID);
            // The read-only list uses the fixed DefaultAclID, so the default ACL is the one that
            // grants read access to the World identifier.
            VELNENEX.Core.ACL acl_worldRead = repository.create<VELNENEX.Core.ACL>(Standard.ACLClassID, Standard.DefaultAclID, false);
            // The names reflect the grants: World(R) lists World only in Read.
            acl_worldRead.Name = "World(R)";
            acl_worldRead.Group = acl_worldRead.ObjectID;
            ((IContainerBase)acl_worldRead.Read).Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            AddDictionary(auth_dict, acl_worldRead.ObjectID);
            // World(RW) lists World in both Read and Write. Its ID is a GUID literal rather than a
            // Standard constant.
            VELNENEX.Core.ACL acl_worldReadWrite = repository.create<VELNENEX.Core.ACL>(Standard.ACLClassID, new ObjectID("8DB0AA5A-C286-4FEC-B501-CDF6CDCF9F42"), false);
            acl_worldReadWrite.Name = "World(RW)";
            acl_worldReadWrite.Group = acl_worldReadWrite.ObjectID;
            ((IContainerBase)acl_worldReadWrite.Read).Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            ((IContainerBase)acl_worldReadWrite.Write).Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            AddDictionary(auth_dict, acl_worldReadWrite.ObjectID);

            VELNENEX.Core.Link defaultACLLink = repository.create<VELNENEX.Core.Link>(Standard.LinkClassID,
                new ObjectID("33796379-B425-441F-8FEB-3E27A9DBBC78"), false);
            // DefaultACL is an ordinary Link object, filed next to the access lists it points to.
            defaultACLLink.Name = "DefaultACL";
            defaultACLLink.Group = defaultACLLink.ObjectID;
            // The link stores the ID of the default ACL, so the default can be found by following
            // the link.
            defaultACLLink.Reference = Standard.DefaultAclID;
            AddDictionary(auth_dict, defaultACLLink.ObjectID);

            // Both Rights objects allow the World identifier and differ only in name and ID.
            VELNENEX.Core.Rights rights_Active = repository.create<VELNENEX.Core.Rights>(Standard.RightsClassID,
                new ObjectID("830F1C02-2B5C-45CC-AD9B-E921BAB11F90"), false);
            rights_Active.Name = "Rights (Active)";
            rights_Active.Group = rights_Active.ObjectID;
            ((IContainerBase)rights_Active.Allowed).Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            AddDictionary(auth_dict, rights_Active.ObjectID);

            VELNENEX.Core.Rights rights_Allowed = repository.create<VELNENEX.Core.Rights>(Standard.RightsClassID,
                new ObjectID("C13342C4-A123-43EC-A160-BBB2A634DF45"), false);
            rights_Allowed.Name = "Rights (Allowed)";
            rights_Allowed.Group = rights_Allowed.ObjectID;
            ((IContainerBase)rights_Allowed.Allowed).Append(Standard.IdentifierClassID, Standard.WorldIdentifierID);
            AddDictionary(auth_dict, rights_Allowed.ObjectID);

            // This covers only objects created so far. Objects created by
            // InitializeStandardFunctions or afterwards are not touched.
            foreach (IObjectProperty i in LocalObjects)
            {
                // Only a null ACL is replaced, so an ACL set earlier in the build is kept.
                if (i.ObjectValue.ACL.IsNull())
                {
                    // For example, the World(R) list itself gets Standard.DefaultAclID, which is
                    // its own ID, as its ACL.
                    i.ObjectValue.ACL = Standard.DefaultAclID;
                }
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Second initialisation phase. Every local object is marked as having its body present and
        /// then gets its post-initialise hook. It runs once all objects exist, so hooks can refer
        /// to any of them.
        /// </summary>
        private void CallInitPhase2()
        {
            // The loop visits each object once, setting its flag and running its hook before
            // moving on. A hook may therefore see objects not yet visited with BodyPresent still
            // false.
            foreach (IObjectProperty i in LocalObjects)
            {
                // Set before the hook runs, so the hook sees the object as fully loaded.
                i.BodyPresent = true;
                // The hook is called on the object value, not on its property.
                i.ObjectValue._CallPostInitialize();
            }
        }

        /// <summary>
        /// Build order. Core types come first, since everything else uses them. Folders come next,
        /// since later steps look them up by ID. Then expressions, flags, resources, utility
        /// classes, status messages, data and ACLs, then intrinsics, which need all types, then
        /// phase two. An exception leaves Initializing true, and lookups stay local.
        /// </summary>
        private void Initialize()
        {
            // While true, getObject and createObject stay in the local tables; see their
            // overrides.
            Initializing = true;
            // Passes this repository as the IRepository that the bootstrap properties are bound
            // to.
            InitializeStandardObjects(this);
            // Creates the folders and files the core classes and types. Objects built by later
            // steps are filed by those steps themselves.
            InitializeStandardDictionaries();
            // Uses _ContainerComplexFieldType and the type objects from the first step, as well as
            // the class and type folders.
            InitializeExpressionClasses();
            // Needs the ObjectFlags folder and the ObjectFlag class from the first two steps.
            InitializeObjectFlags();
            // Uses the Resource folders created by InitializeStandardDictionaries and the type
            // objects from the first step.
            InitializeResources();
            // Defines the Application, Option, Connection and DatabaseInfo classes that the
            // intrinsics step refers to later.
            InitializeUtilityObjects();
            // Needs only the Status folder, the Object class and the String type.
            InitializeStatusObjects();
            InitializeData();
            // Runs after Data, so the default-ACL sweep reaches DefaultCopyExcludes and everything
            // built before it.
            InitializeACL();
            // The last building step, run once every type it names exists.
            InitializeStandardFunctions();
            // Runs with Initializing still true, so any lookup made by a post-initialise hook
            // stays in the local tables.
            CallInitPhase2();
            // From here on, lookups and creation go to BaseRepository.
            Initializing = false;
        }
        #endregion
        /// <summary>
        /// Appends a field definition to a fields container and wires its FieldID, Name, DataType,
        /// Expression and Init properties directly, without going through the repository. The new
        /// field is placed at the index equal to the count before the add: with 3 fields present it
        /// lands at index 3. Expression and Init start as null.
        /// </summary>
        public VELNENEX.Core.ComplexField InitField<TFieldType>(IContainerValueProperty<VELNENEX.Core.ComplexField> fields,
            string name, Guid fieldID, VELNENEX.Core.Types.Type fieldType, VELNENEX.Core.ObjectID typedID)
            where TFieldType : ComplexField
        {
            // num is captured before Add and then used as the index of the new element. Reading
            // Count after the add would point one past it.
            int num = fields._Value.Count;
            // The field property is created with _ComplexField as its type, so that member must
            // already be set. InitializeStandardObjects does this in its first pass.
            IValueProperty<ComplexField> fieldProp = new FieldProperty<TFieldType>(fields, num, _ComplexField);
            // The property is stored before its sub-properties exist. Each sub-property below is
            // created with the stored element as its parent.
            fields._Value.Add(fieldProp);
            // valuebase is the stored element viewed as IPropertyBase. It is the parent of all
            // five sub-properties.
            IPropertyBase valuebase = (IPropertyBase)fields._Value[num];
            // FieldID is typed by _FieldIDType and starts at the fieldID argument.
            fields._Value[num]._Value._prop_FieldID = new SourceProperty<System.Guid, System.Guid>(_FieldIDType, valuebase, VELNENEX.Core.ComplexField._fieldID_FieldID, fieldID);
            fields._Value[num]._Value._prop_Name = new SourceProperty<string, System.Guid>(_StringType, valuebase, VELNENEX.Core.ComplexField._fieldID_Name, name);
            // DataType stores typedID and is typed by _TypeClass, so it holds a reference to a
            // type object.
            fields._Value[num]._Value._prop_DataType = new SourceProperty<ObjectID, System.Guid>(_TypeClass, valuebase, VELNENEX.Core.ComplexField._fieldID_DataType, typedID);
            // Expression and Init start null, so a field made here has no expression or
            // initial-value text until one is assigned later.
            fields._Value[num]._Value._prop_Expression = new SourceProperty<string, System.Guid>(_StringType, valuebase, VELNENEX.Core.ComplexField._fieldID_Expression, null);
            fields._Value[num]._Value._prop_Init = new SourceProperty<string, System.Guid>(_StringType, valuebase, VELNENEX.Core.ComplexField._fieldID_Init, null);
            // With a null fieldType only the DataType ID is recorded, and _FieldType and
            // _UnderlyingFieldType stay unset.
            if (fieldType != null)
            {
                // When a type is given, both the catalogue type and its CLR type are cached on the
                // field.
                fields._Value[num]._Value._FieldType = fieldType;
                fields._Value[num]._Value._UnderlyingFieldType = fieldType._UnderlyingType;
            }
            // Returns the field value rather than the property. Callers keep it in static _field_
            // members.
            return fieldProp._Value;
        }

        /// <summary>
        /// Overload without a field type: only the typed ID is stored.
        /// </summary>
        public VELNENEX.Core.ComplexField InitField<TFieldType>(IContainerValueProperty<VELNENEX.Core.ComplexField> fields,
            string name, Guid fieldID, VELNENEX.Core.ObjectID typedID)
            where TFieldType : ComplexField
        {
            // Passing null for fieldType takes the branch in the full overload that leaves
            // _FieldType unset.
            return InitField<TFieldType>(fields, name, fieldID, null, typedID);
        }

        /// <summary>
        /// Creates the header properties every object has: Parent, Group, Name, ACL, the two dates
        /// and Inactive. Both dates start at the shared default _DT. It needs _ObjectClass,
        /// _StringType, _ACLClass, _DateTimeType and _BooleanType to be set first.
        /// </summary>
        void InitObject(VELNENEX.Core.Object obj, IPropertyBase parent)
        {
            // Each header property is parented to the given property, which the wrappers below
            // supply as the object's own ObjectProperty.
            obj._prop_Parent = new SourceProperty<ObjectID, System.Guid>(_ObjectClass, parent, VELNENEX.Core.Object._fieldID_Parent);
            obj._prop_Group = new SourceProperty<ObjectID, System.Guid>(_ObjectClass, parent, VELNENEX.Core.Object._fieldID_Group);
            obj._prop_Name = new SourceProperty<string, System.Guid>(_StringType, parent, VELNENEX.Core.Object._fieldID_Name);
            obj._prop_ACL = new SourceProperty<ObjectID, System.Guid>(_ACLClass, parent, VELNENEX.Core.Object._fieldID_ACL);
            // Both dates start at _DT, and no current time is read.
            obj._prop_CreationDate = new SourceProperty<System.DateTime, System.Guid>(_DateTimeType, parent, VELNENEX.Core.Object._fieldID_CreationDate, _DT);
            obj._prop_ModificationDate = new SourceProperty<System.DateTime, System.Guid>(_DateTimeType, parent, VELNENEX.Core.Object._fieldID_ModificationDate, _DT);
            // Inactive gets no initial value argument, unlike the two dates.
            obj._prop_Inactive = new SourceProperty<bool, System.Guid>(_BooleanType, parent, VELNENEX.Core.Object._fieldID_Inactive);
        }

        /// <summary>
        /// Adds PrebuiltType on top of the object header properties.
        /// </summary>
        void InitType(VELNENEX.Core.Types.Type type, IPropertyBase parent)
        {
            InitObject((VELNENEX.Core.Object)type, parent);
            // PrebuiltType is typed by _StringType. InitializeStandardObjects fills it with a CLR
            // type name, usually the FullName.
            type._prop_PrebuiltType = new SourceProperty<string, System.Guid>(_StringType, parent, VELNENEX.Core.Types.Type._fieldID_PrebuiltType);
        }

        void InitType(ObjectProperty<VELNENEX.Core.Types.Type> type)
        {
            // The property is passed both as the owner of the value and as the parent of the new
            // sub-properties.
            InitType(type._Value, type);
        }

        /// <summary>
        /// Adds BaseType on top of the type properties; its values refer to the ComplexType class.
        /// </summary>
        void InitComplexType(VELNENEX.Core.Types.ComplexType complexType, IPropertyBase parent)
        {
            InitType(complexType, parent);
            // BaseType stores a class ID. InitializeStandardObjects assigns it after this call.
            complexType._prop_BaseType = new SourceProperty<ObjectID, System.Guid>(_ComplexType, parent, VELNENEX.Core.Types.ComplexType._fieldID_BaseType);
        }

        void InitComplexType(ObjectProperty<ComplexType> complexType)
        {
            // Unwraps the property, as the other single-argument wrappers do.
            InitComplexType(complexType._Value, complexType);
        }

        void InitObjectType(ObjectProperty<VELNENEX.Core.Types.ObjectType> objectType)
        {
            // Nothing is added here beyond ComplexType, so an ObjectType gets exactly the
            // ComplexType set of header properties.
            InitComplexType(objectType._Value, objectType);
        }

        /// <summary>
        /// Containers are types with a ComponentType property in addition to the type header
        /// properties.
        /// </summary>
        void InitContainerType(ObjectProperty<VELNENEX.Core.Types.Container> containerType)
        {
            // Calls InitType, not InitComplexType, so containers get no BaseType property.
            InitType(containerType._Value, containerType);
            // ComponentType is typed by _ContainerType, the Container class.
            containerType._Value._prop_ComponentType = new SourceProperty<ObjectID, System.Guid>(_ContainerType, containerType, VELNENEX.Core.Types.Container._fieldID_ComponentType);
        }

        /// <summary>
        /// Bootstraps the self-describing core. ObjectType is its own class, so these objects are
        /// built directly as properties instead of through create. The work goes in passes. First
        /// every bootstrap object is constructed and the cached type members are set. Then Fields
        /// containers and field definitions are attached. Then header properties, names and groups
        /// are filled in and the objects are registered. Moving a step ahead of what it uses leaves
        /// nulls in the property wiring.
        /// </summary>
        void InitializeStandardObjects(IRepository repository)
        {
            /* Define predefined declarations */
            /* ObjectType */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iObjectType = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(null, repository, Standard.ObjectTypeID, Standard.ObjectTypeID, null);
            // ObjectType is constructed with no class, because its class is itself. Its Class
            // property is then pointed back at its own ID.
            iObjectType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.ObjectType);
            // Must be set before any other bootstrap object is constructed, since each of them
            // passes _ObjectType as its class.
            _ObjectType = iObjectType._Value;
            // Class is created directly, because ObjectType has no other class object to take it
            // from. Its value is ObjectTypeID itself.
            iObjectType.Value._prop_Class = new SourceProperty<ObjectID, System.Guid>(_ObjectType, iObjectType, Core.Object._fieldID_Class, Standard.ObjectTypeID);
            /* Object (Intrinsic) */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iObject = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.ObjectClassID, Standard.ObjectTypeID, iObjectType.Value);
            // Object's CLR type is Core.Object, the base of every catalogue object.
            iObject.Value._UnderlyingType = typeof(Core.Object);
            // Object is the root of the class hierarchy and has no base type.
            iObject.Value._BaseType = null;
            /* Type */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iTypeClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.TypeClassID, Standard.ObjectTypeID, iObjectType.Value);
            iTypeClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Type);
            // _BaseType holds object references at this stage. The ID-valued BaseType is set in
            // the second pass.
            iTypeClass.Value._BaseType = iObject.Value;
            /* ComplexType */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iComplexType = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.ComplexTypeID, Standard.ObjectTypeID, iObjectType.Value);
            iComplexType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.ComplexType);
            // ComplexType derives from Type.
            iComplexType.Value._BaseType = iTypeClass.Value;
            // ObjectType derives from ComplexType, and this can only be set once ComplexType
            // exists. At the object level the cycle is ObjectType → ComplexType → Type → Object.
            iObjectType.Value._BaseType = iComplexType.Value;
            /* Interface */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iInterfaceType = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, VELNENEX.Core.Types.Interface._ClassID, Standard.ObjectTypeID, iObjectType.Value);
            iInterfaceType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Interface);
            // Interface derives from Type, like ComplexType and Container.
            iInterfaceType.Value._BaseType = iTypeClass.Value;
            /* String */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iStringClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.StringClassID, Standard.ObjectTypeID, iObjectType.Value);
            // String's class object holds the CLR type. The matching type object follows on the
            // next line.
            iStringClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.String);
            // Each primitive is a pair. A class object holds the CLR type, and a type object is an
            // instance of that class. The type objects get their final IDs and names in the second
            // pass below.
            ObjectProperty<VELNENEX.Core.Types.String> iStringType = new ObjectProperty<VELNENEX.Core.Types.String>(_ObjectType, repository, Standard.StringTypeID, Standard.StringClassID, iStringClass.Value);
            /* DateTime */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iDateTimeClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.DateTimeClassID, Standard.ObjectTypeID, iObjectType.Value);
            iDateTimeClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.DateTime);
            // DateTime follows the same class and type pattern as String.
            ObjectProperty<VELNENEX.Core.Types.DateTime> iDateTimeType = new ObjectProperty<VELNENEX.Core.Types.DateTime>(_ObjectType, repository, Standard.DateTimeTypeID, Standard.DateTimeClassID, iDateTimeClass.Value);
            /* TimeSpan */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iTimeSpanClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.TimeSpanClassID, Standard.ObjectTypeID, iObjectType.Value);
            iTimeSpanClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.TimeSpan);
            ObjectProperty<VELNENEX.Core.Types.TimeSpan> iTimeSpanType = new ObjectProperty<VELNENEX.Core.Types.TimeSpan>(_ObjectType, repository, Standard.TimeSpanTypeID, Standard.TimeSpanClassID, iTimeSpanClass.Value);
            /* ID */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iIDClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.IDClassID, Standard.ObjectTypeID, iObjectType.Value);
            iIDClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.ID);
            // ID's class and type pair is built like the other primitives. FieldID and
            // OverrideFieldID below derive from it in the second pass.
            ObjectProperty<VELNENEX.Core.Types.ID> iIDType = new ObjectProperty<VELNENEX.Core.Types.ID>(_ObjectType, repository, Standard.IDTypeID, Standard.IDClassID, iIDClass.Value);
            /* FieldID */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iFieldIDClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.FieldIDClassID, Standard.ObjectTypeID, iObjectType.Value);
            iFieldIDClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.FieldID);
            ObjectProperty<VELNENEX.Core.Types.FieldID> iFieldIDType = new ObjectProperty<VELNENEX.Core.Types.FieldID>(_ObjectType, repository, Standard.FieldIDTypeID, Standard.FieldIDClassID, iFieldIDClass.Value);
            /* OverrideFieldID */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iOverrideFieldIDClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(
                _ObjectType, repository, Standard.OverrideFieldIDClassID, Standard.ObjectTypeID, iObjectType.Value);
            iOverrideFieldIDClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.OverrideFieldID);
            ObjectProperty<VELNENEX.Core.Types.OverrideFieldID> iOverrideFieldIDType = new ObjectProperty<VELNENEX.Core.Types.OverrideFieldID>(
                _ObjectType, repository, Standard.OverrideFieldIDTypeID, Standard.OverrideFieldIDClassID, iOverrideFieldIDClass.Value);
            /* Int32 */
            ObjectProperty<ObjectType> iInt32Class = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.Int32ClassID, Standard.ObjectTypeID, iObjectType.Value);
            iInt32Class.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Int32);
            // Int32's type object is built here, while Int64, UInt32, UInt64, Float and Double get
            // their type objects only in the second pass.
            ObjectProperty<VELNENEX.Core.Types.Int32> iInt32Type = new ObjectProperty<VELNENEX.Core.Types.Int32>(_ObjectType, repository, Standard.Int32TypeID, Standard.Int32ClassID, iInt32Class.Value);
            /* Blob */
            ObjectProperty<ObjectType> iBlobClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.BlobClassID, Standard.ObjectTypeID, iObjectType.Value);
            iBlobClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Blob);
            ObjectProperty<VELNENEX.Core.Types.Blob> iBlobType = new ObjectProperty<VELNENEX.Core.Types.Blob>(_ObjectType, repository, Standard.BlobTypeID, Standard.BlobClassID, iBlobClass.Value);
            /* Bool */
            ObjectProperty<ObjectType> iBoolClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.BoolClassID, Standard.ObjectTypeID, iObjectType.Value);
            iBoolClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Bool);
            ObjectProperty<VELNENEX.Core.Types.Bool> iBoolType = new ObjectProperty<VELNENEX.Core.Types.Bool>(_ObjectType, repository, Standard.BoolTypeID, Standard.BoolClassID, iBoolClass.Value);
            /* Container(Type) */
            ObjectProperty<ObjectType> iArrayClass = new ObjectProperty<VELNENEX.Core.Types.ObjectType>(_ObjectType, repository, Standard.ArrayClassID, Standard.ObjectTypeID, iObjectType.Value);
            iArrayClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Container);
            // The Container class derives from Type, so container types are themselves types.
            iArrayClass.Value._BaseType = iTypeClass.Value;
            /* InterfaceField */
            ObjectProperty<ComplexType> iInterfaceFieldType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, InterfaceField._ClassID, Standard.ComplexTypeID, iComplexType.Value);
            iInterfaceFieldType.Value._UnderlyingType = typeof(InterfaceField);
            // Container types keep the component type as an object reference for now. The
            // ComponentType ID is set in the second pass.
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerInterfaceType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, InterfaceField._ContainerTypeID, Standard.ArrayClassID, iArrayClass.Value);
            // Container types hold a ContainerValue of value properties. The elements here are
            // InterfaceField values.
            iContainerInterfaceType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<InterfaceField>>);
            iContainerInterfaceType.Value._ComponentType = iInterfaceFieldType.Value;
            /* Container<Interface> */
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerInterface = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, VELNENEX.Core.Types.Interface._ContainerTypeID, Standard.ArrayClassID, iArrayClass.Value);
            // Container<Interface> stores interface IDs, so its CLR type holds ObjectID values.
            iContainerInterface.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<ObjectID>>);
            iContainerInterface.Value._ComponentType = iInterfaceType.Value;
            /* ComplexField */
            ObjectProperty<ComplexType> iComplexFieldType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.ComplexFieldTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iComplexFieldType.Value._UnderlyingType = typeof(VELNENEX.Core.ComplexField);
            ObjectProperty<VELNENEX.Core.Types.Container> iArrayContainerComplexFieldType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ArrayComplexFieldTypeTypeID, Standard.ArrayClassID, iArrayClass.Value);
            // This is the container type behind every Fields property assigned below. It is cached
            // as _ContainerComplexFieldType.
            iArrayContainerComplexFieldType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<VELNENEX.Core.ComplexField>>);
            iArrayContainerComplexFieldType.Value._ComponentType = iComplexFieldType.Value;
            /* ComplexOverride */
            ObjectProperty<ComplexType> iComplexOverrideType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.ComplexOverrideTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iComplexOverrideType.Value._UnderlyingType = typeof(VELNENEX.Core.ComplexOverride);
            ObjectProperty<VELNENEX.Core.Types.Container> iArrayContainerComplexOverrideType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ArrayComplexOverrideTypeTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iArrayContainerComplexOverrideType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<VELNENEX.Core.ComplexOverride>>);
            iArrayContainerComplexOverrideType.Value._ComponentType = iComplexOverrideType.Value;
            /* Parameter */
            ObjectProperty<ComplexType> iParameterType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.ParameterTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iParameterType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Parameter);
            ObjectProperty<VELNENEX.Core.Types.Container> iParameterContainerTypeType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ParameterContainerTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iParameterContainerTypeType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<VELNENEX.Core.Types.Parameter>>);
            iParameterContainerTypeType.Value._ComponentType = iParameterType.Value;
            /* FunctionBase */
            ObjectProperty<ComplexType> iFunctionBaseType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.FunctionBaseTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iFunctionBaseType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.FunctionBase);
            ObjectProperty<VELNENEX.Core.Types.Container> iFunctionContainerType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.FunctionContainerTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iFunctionContainerType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<VELNENEX.Core.Types.FunctionBase>>);
            // The Functions container holds FunctionBase entries. Function and Intrinsic are both
            // declared as deriving from FunctionBase in the second pass.
            iFunctionContainerType.Value._ComponentType = iFunctionBaseType.Value;
            /* Function */
            ObjectProperty<ComplexType> iFunctionType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.FunctionTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iFunctionType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Function);
            /* Intrinsic */
            ObjectProperty<ComplexType> iIntrinsicType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(_ObjectType, repository, Standard.IntrinsicTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iIntrinsicType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Intrinsic);
            /* Container<Object> */
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerObjectType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ContainerObjectTypeTypeID, Standard.ArrayClassID, iArrayClass.Value);
            // This is the same ContainerValue<IValueProperty<ObjectID>> as Container<Interface>.
            // Only the component type differs.
            iContainerObjectType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<ObjectID>>);
            iContainerObjectType.Value._ComponentType = iObject.Value;
            /* Dictionary */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iDictionaryClass = new ObjectProperty<ObjectType>(_ObjectType, repository, Standard.DictionaryClassID, Standard.ObjectTypeID, iObjectType.Value);
            iDictionaryClass.Value._UnderlyingType = typeof(VELNENEX.Core.Dictionary);
            /* CappedDictionary */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iCappedDictionaryClass = new ObjectProperty<ObjectType>(_ObjectType, repository, Standard.CappedDictionaryClassID, Standard.ObjectTypeID, iObjectType.Value);
            iCappedDictionaryClass.Value._UnderlyingType = typeof(VELNENEX.Core.CappedDictionary);
            /* Identifier */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iIdentifierClass = new ObjectProperty<ObjectType>(_ObjectType, repository, Standard.IdentifierClassID, Standard.ObjectTypeID, iObjectType.Value);
            iIdentifierClass.Value._UnderlyingType = typeof(VELNENEX.Core.Identifier);
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerIdentifierType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ContainerIdentifierTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iContainerIdentifierType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<ObjectID>>);
            // Its component is the Identifier class. ACL Read and Write and Rights Allowed use
            // this container type.
            iContainerIdentifierType.Value._ComponentType = iIdentifierClass.Value;
            /* Container<Dictionary> */
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerDictType = new ObjectProperty<VELNENEX.Core.Types.Container>(_ObjectType, repository, Standard.ContainerDictionaryTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iContainerDictType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<ObjectID>>);
            // The component is Dictionary. ComplexType's Usings field is typed by this container.
            iContainerDictType.Value._ComponentType = iDictionaryClass.Value;
            /* ACL */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iACLClass = new ObjectProperty<ObjectType>(_ObjectType, repository, Standard.ACLClassID, Standard.ObjectTypeID, iObjectType.Value);
            iACLClass.Value._UnderlyingType = typeof(VELNENEX.Core.ACL);
            /* SimpleIcon */
            ObjectProperty<VELNENEX.Core.Types.ComplexType> iSimpleIconType = new ObjectProperty<VELNENEX.Core.Types.ComplexType>(
                _ObjectType, repository, Standard.SimpleIconTypeID, Standard.ComplexTypeID, iComplexType.Value);
            iSimpleIconType.Value._UnderlyingType = typeof(VELNENEX.Core.Types.SimpleIcon);
            ObjectProperty<VELNENEX.Core.Types.Container> iContainerSimpleIconType = new ObjectProperty<VELNENEX.Core.Types.Container>(
                _ObjectType, repository, Standard.ContainerSimpleIconTypeID, Standard.ArrayClassID, iArrayClass.Value);
            iContainerSimpleIconType.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<SimpleIcon>>);
            iContainerSimpleIconType.Value._ComponentType = iSimpleIconType.Value;
            /* Icon */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iIconClass = new ObjectProperty<ObjectType>(
                _ObjectType, repository, Standard.IconTypeID, Standard.ObjectTypeID, iObjectType.Value);
            iIconClass.Value._UnderlyingType = typeof(VELNENEX.Core.Icon);

            // The ObjectFlag class and its container are built here because Object's ObjectFlags
            // field, defined below, is typed by the container.
            ObjectProperty<ObjectType> objectFlagClass = new ObjectProperty<ObjectType>(_ObjectType, repository,
                ObjectFlag._ClassID, Standard.ObjectTypeID, iObjectType.Value);
            objectFlagClass.Value._UnderlyingType = typeof(ObjectFlag);
            ObjectProperty<Container> objectFlagArray = new ObjectProperty<Container>(_ObjectType, repository,
                ObjectFlag._ContainerTypeID, Standard.ArrayClassID, iArrayClass.Value);
            objectFlagArray.Value._UnderlyingType = typeof(ContainerValue<IValueProperty<ObjectID>>);
            objectFlagArray.Value._ComponentType = objectFlagClass.Value;

            /* First Pass Setup */
            _TypeClass = iTypeClass._Value;
            // These assignments, together with _ObjectType, supply every type that InitObject and
            // InitField need.
            _StringType = iStringType._Value;
            _BooleanType = iBoolType._Value;
            _InterfaceField = iInterfaceFieldType._Value;
            _ComplexField = iComplexFieldType._Value;
            _ObjectClass = iObject.Value;
            _ComplexType = iComplexType.Value;
            _ContainerType = iArrayClass.Value;
            _ContainerComplexFieldType = iArrayContainerComplexFieldType.Value;
            _DateTimeType = iDateTimeType._Value;
            _ACLClass = iACLClass._Value;
            _FieldIDType = iFieldIDType._Value;
            /* GetLink to Fields container - Phase 1 */
            iTypeClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iTypeClass, ComplexType._fieldID_Fields);
            // Every bootstrap complex type gets its own Fields container, typed as
            // Container<ComplexField> and owned by its own property.
            iComplexType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iComplexType, ComplexType._fieldID_Fields);
            iObjectType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iObjectType, ComplexType._fieldID_Fields);
            iInterfaceType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iInterfaceType, ComplexType._fieldID_Fields);
            iStringClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iStringClass, ComplexType._fieldID_Fields);
            iDateTimeClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iDateTimeClass, ComplexType._fieldID_Fields);
            iTimeSpanClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iTimeSpanClass, ComplexType._fieldID_Fields);
            iIDClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iIDClass, ComplexType._fieldID_Fields);
            iFieldIDClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iFieldIDClass, ComplexType._fieldID_Fields);
            iOverrideFieldIDClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iOverrideFieldIDClass, ComplexType._fieldID_Fields);
            iInt32Class.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iInt32Class, ComplexType._fieldID_Fields);
            iBlobClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iBlobClass, ComplexType._fieldID_Fields);
            iBoolClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iBoolClass, ComplexType._fieldID_Fields);
            iArrayClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iArrayClass, ComplexType._fieldID_Fields);
            iInterfaceFieldType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iInterfaceFieldType, ComplexType._fieldID_Fields);
            iComplexFieldType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iComplexFieldType, ComplexType._fieldID_Fields);
            iComplexOverrideType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iComplexOverrideType, ComplexType._fieldID_Fields);
            iParameterType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iParameterType, ComplexType._fieldID_Fields);
            iFunctionBaseType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iFunctionBaseType, ComplexType._fieldID_Fields);
            iFunctionType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iFunctionType, ComplexType._fieldID_Fields);
            iDictionaryClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iDictionaryClass, ComplexType._fieldID_Fields);
            iACLClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iACLClass, ComplexType._fieldID_Fields);
            iSimpleIconType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iSimpleIconType, ComplexType._fieldID_Fields);
            iIconClass.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iIconClass, ComplexType._fieldID_Fields);
            // Object is not in this list. It gets its container just before its fields are
            // defined, built on the cached _ContainerComplexFieldType, which is the same container
            // type.
            iIntrinsicType.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(iArrayContainerComplexFieldType.Value, iIntrinsicType, ComplexType._fieldID_Fields);
            /* Complete complex declarations */
            InitField<ComplexFieldInternal>(iInterfaceFieldType.Value._prop_Fields, "Name", InterfaceField._fieldID_Name, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iInterfaceFieldType.Value._prop_Fields, "DataType", InterfaceField._fieldID_DataType, iTypeClass._Value, Standard.TypeClassID);
            // ComplexField's five fields, FieldID, Name, DataType, Expression and Init, match the
            // five sub-properties InitField creates on every field definition.
            InitField<ComplexFieldFieldID>(iComplexFieldType.Value._prop_Fields, "FieldID", VELNENEX.Core.ComplexField._fieldID_FieldID, (VELNENEX.Core.Types.Type)_FieldIDType, Standard.FieldIDTypeID);
            InitField<ComplexFieldInternal>(iComplexFieldType.Value._prop_Fields, "Name", VELNENEX.Core.ComplexField._fieldID_Name, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iComplexFieldType.Value._prop_Fields, "DataType", VELNENEX.Core.ComplexField._fieldID_DataType, iTypeClass._Value, Standard.TypeClassID);
            InitField<ComplexFieldInternal>(iComplexFieldType.Value._prop_Fields, "Expression", VELNENEX.Core.ComplexField._fieldID_Expression, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iComplexFieldType.Value._prop_Fields, "Init", VELNENEX.Core.ComplexField._fieldID_Init, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            /* Object */
            iObject.Value._prop_Fields = new ContainerSourceProperty<ComplexField, System.Guid>(_ContainerComplexFieldType, iObject, ComplexType._fieldID_Fields);
            // Object's fields form the header every object carries. Each uses a dedicated field
            // class such as ComplexFieldName or ComplexFieldClass.
            InitField<ComplexFieldName>(iObject.Value._prop_Fields, "Name", Core.Object._fieldID_Name, iStringType._Value, Standard.StringTypeID);
            // Class is typed by ObjectType, because an object's class is a class object.
            InitField<ComplexFieldClass>(iObject.Value._prop_Fields, "Class", Core.Object._fieldID_Class, iObjectType._Value, Standard.ObjectTypeID);
            // Parent and Group are typed by Object itself.
            InitField<ComplexFieldParent>(iObject.Value._prop_Fields, "Parent", Core.Object._fieldID_Parent, iObject._Value, Standard.ObjectClassID);
            InitField<ComplexFieldGroup>(iObject.Value._prop_Fields, "Group", Core.Object._fieldID_Group, iObject._Value, Standard.ObjectClassID);
            InitField<ComplexFieldACL>(iObject.Value._prop_Fields, "ACL", Core.Object._fieldID_ACL, iACLClass._Value, Standard.ACLClassID);
            InitField<ComplexFieldCreationDate>(iObject.Value._prop_Fields, "CreationDate", Core.Object._fieldID_CreationDate, iDateTimeType._Value, Standard.DateTimeTypeID);
            // ModificationDate uses the same field class as CreationDate.
            InitField<ComplexFieldCreationDate>(iObject.Value._prop_Fields, "ModificationDate", Core.Object._fieldID_ModificationDate, iDateTimeType._Value, Standard.DateTimeTypeID);
            // Inactive uses the ComplexFieldHeader field class.
            InitField<ComplexFieldHeader>(iObject.Value._prop_Fields, "Inactive", Core.Object._fieldID_Inactive, iBoolType._Value, Standard.BoolTypeID);
            // ObjectFlags is typed by the ObjectFlag container built above.
            InitField<ComplexFieldFlags>(iObject.Value._prop_Fields, "ObjectFlags", VELNENEX.Core.Object._fieldID_ObjectFlags, objectFlagArray._Value, ObjectFlag._ContainerTypeID);

            // Type declares AssemblyName and PrebuiltType as strings, and a Functions container.
            InitField<ComplexFieldInternal>(iTypeClass.Value._prop_Fields, "AssemblyName", Core.Types.Type._fieldID_AssemblyName, iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iTypeClass.Value._prop_Fields, "PrebuiltType", Core.Types.Type._fieldID_PrebuiltType, iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iTypeClass.Value._prop_Fields, "Functions", VELNENEX.Core.Types.Type._fieldID_Functions, iFunctionContainerType._Value, Standard.FunctionContainerTypeID);

            InitField<ComplexFieldInternal>(iInterfaceType.Value._prop_Fields, "Implements", Core.Types.Interface._fieldID_Implements, iContainerInterface._Value, Core.Types.Interface._ContainerTypeID);
            InitField<ComplexFieldInternal>(iInterfaceType.Value._prop_Fields, "Fields", Core.Types.Interface._fieldID_Fields, iContainerInterfaceType._Value, InterfaceField._ContainerTypeID);

            /* ComplexType */
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "BaseType", VELNENEX.Core.Types.ComplexType._fieldID_BaseType, iComplexType._Value, Standard.ComplexTypeID);
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "Implements", VELNENEX.Core.Types.ComplexType._fieldID_Implements, iContainerInterface._Value, Core.Types.Interface._ContainerTypeID);
            // Fields is typed by Container<ComplexField>, the same container type that holds these
            // definitions.
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "Fields", VELNENEX.Core.Types.ComplexType._fieldID_Fields, iArrayContainerComplexFieldType._Value, Standard.ArrayComplexFieldTypeTypeID);
            // The Overrides field is declared here. InitializeUtilityObjects and the
            // Authentication class extend it with ComplexOverride entries.
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "Overrides", VELNENEX.Core.Types.ComplexType._fieldID_Overrides, iArrayContainerComplexOverrideType._Value, Standard.ArrayComplexOverrideTypeTypeID);
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "GroupClass", VELNENEX.Core.Types.ComplexType._fieldID_GroupClass, iComplexType._Value, Standard.ComplexTypeID);
            // Usings is a container of Dictionary IDs. InitializeStandardDictionaries appends the
            // Types folder to Object's Usings.
            InitField<ComplexFieldInternal>(iComplexType.Value._prop_Fields, "Usings", VELNENEX.Core.Types.ComplexType._fieldID_Usings, iContainerDictType._Value, Standard.ContainerDictionaryTypeID);

            /* Container */
            InitField<ComplexFieldInternal>(iArrayClass.Value._prop_Fields, "ComponentType", VELNENEX.Core.Types.Container._fieldID_ComponentType, iTypeClass._Value, Standard.TypeClassID);
            /* Container<ComplexOverride> */
            InitField<ComplexFieldInternal>(iComplexOverrideType.Value._prop_Fields, "BaseField", VELNENEX.Core.ComplexOverride._fieldID_BaseField, iOverrideFieldIDType._Value, Standard.ComplexTypeID);
            // An override's Expression and Init are strings. InitializeUtilityObjects fills them
            // with expression text.
            InitField<ComplexFieldInternal>(iComplexOverrideType.Value._prop_Fields, "Expression", VELNENEX.Core.ComplexOverride._fieldID_Expression, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iComplexOverrideType.Value._prop_Fields, "Init", VELNENEX.Core.ComplexOverride._fieldID_Init, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);

            /* Parameter */
            InitField<ComplexFieldInternal>(iParameterType.Value._prop_Fields, "Name", Core.Types.Parameter._fieldID_Name, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iParameterType.Value._prop_Fields, "Type", Core.Types.Parameter._fieldID_Type, iTypeClass._Value, Standard.TypeClassID);

            /* Function.Prototype */
            InitField<ComplexFieldInternal>(iFunctionBaseType.Value._prop_Fields, "Name", Core.Types.FunctionBase._fieldID_Name, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            InitField<ComplexFieldInternal>(iFunctionBaseType.Value._prop_Fields, "ResultType", Core.Types.FunctionBase._fieldID_ResultType, iTypeClass._Value, Standard.TypeClassID);
            InitField<ComplexFieldInternal>(iFunctionBaseType.Value._prop_Fields, "Parameter", Core.Types.FunctionBase._fieldID_Parameter, (VELNENEX.Core.Types.Type)iParameterContainerTypeType._Value, Standard.ParameterContainerTypeID);

            /* Function */
            InitField<ComplexFieldInternal>(iFunctionType.Value._prop_Fields, "Expression", Core.Types.Function._fieldID_Expression, (VELNENEX.Core.Types.Type)iStringType._Value, Standard.StringTypeID);
            /* Intrinsic */
            InitField<ComplexFieldInternal>(iIntrinsicType.Value._prop_Fields, "Static", Core.Types.Intrinsic._fieldID_Static, (VELNENEX.Core.Types.Type)iBoolType._Value, Standard.BoolTypeID);
            /* Dictionary */
            Core.Dictionary._field_Objects = InitField<Core.ComplexField>(iDictionaryClass.Value._prop_Fields, "Objects", Core.Dictionary._fieldID_Objects, iContainerObjectType._Value, Standard.ContainerObjectTypeTypeID);
            /* ACL */
            InitField<ComplexField>(iACLClass.Value._prop_Fields, "Read", Core.ACL._fieldID_Read, iContainerIdentifierType._Value, Standard.ContainerIdentifierTypeID);
            InitField<ComplexField>(iACLClass.Value._prop_Fields, "Write", Core.ACL._fieldID_Write, iContainerIdentifierType._Value, Standard.ContainerIdentifierTypeID);

            // SimpleIcon is a Size and an Image blob. Icon holds a container of them.
            InitField<ComplexField>(iSimpleIconType.Value._prop_Fields, "Size", SimpleIcon._fieldID_Size, iInt32Type._Value, Standard.Int32TypeID);
            InitField<ComplexField>(iSimpleIconType.Value._prop_Fields, "Image", SimpleIcon._fieldID_Image, iBlobType._Value, Standard.BlobTypeID);

            InitField<ComplexField>(iIconClass.Value._prop_Fields, "Images", Core.Icon._fieldID_Images, iContainerSimpleIconType._Value, Standard.ContainerSimpleIconTypeID);

            /* Prepare Second Pass Initializations */
            /* Object */
            InitObjectType(iObjectType);
            // PrebuiltType needs the header properties InitObjectType has just created, so it must
            // follow that call.
            iObjectType.Value.PrebuiltType = iObjectType.Value._UnderlyingType.FullName;
            // BaseType by ID mirrors the object link set through _BaseType in the first pass.
            iObjectType.Value.BaseType = Standard.ComplexTypeID;
            iObjectType.Value.Name = "ObjectType";
            iObjectType.Value.Group = iObjectType.Value.ObjectID;
            MyAddObject(Standard.ObjectTypeID, iObjectType);
            /* ComplexType */
            InitObjectType(iComplexType);
            iComplexType.Value.PrebuiltType = iComplexType.Value._UnderlyingType.FullName;
            iComplexType.Value.BaseType = Standard.TypeClassID;
            iComplexType.Value.Name = "ComplexType";
            iComplexType.Value.Group = iComplexType.Value.ObjectID;
            MyAddObject(Standard.ComplexTypeID, iComplexType);
            /* InterfaceField */
            InitComplexType(iInterfaceFieldType);
            iInterfaceFieldType.Value.PrebuiltType = typeof(InterfaceField).FullName;
            iInterfaceFieldType.Value.BaseType = Standard.NullObjectID;
            iInterfaceFieldType.Value.Name = "InterfaceField";
            iInterfaceFieldType.Value.Group = iInterfaceFieldType.Value.ObjectID;
            MyAddObject(InterfaceField._ClassID, iInterfaceFieldType);
            /* Interface */
            InitObjectType(iInterfaceType);
            iInterfaceType.Value.PrebuiltType = iInterfaceType.Value._UnderlyingType.FullName;
            iInterfaceType.Value.BaseType = Standard.TypeClassID;
            iInterfaceType.Value.Name = "Interface";
            iInterfaceType.Value.Group = iInterfaceType.Value.ObjectID;
            /* ComplexField */
            InitComplexType(iComplexFieldType);
            iComplexFieldType.Value.PrebuiltType = typeof(VELNENEX.Core.ComplexField).FullName;
            // The value-like complex types get NullObjectID as their base, unlike classes, which
            // derive from Object or Type.
            iComplexFieldType.Value.BaseType = Standard.NullObjectID;
            iComplexFieldType.Value.Name = "ComplexField";
            iComplexFieldType.Value.Group = iComplexFieldType.Value.ObjectID;
            MyAddObject(Standard.ComplexFieldTypeID, iComplexFieldType);
            /* ComplexOverride */
            InitComplexType(iComplexOverrideType);
            iComplexOverrideType.Value.PrebuiltType = typeof(VELNENEX.Core.ComplexOverride).FullName;
            iComplexOverrideType.Value.BaseType = Standard.NullObjectID;
            iComplexOverrideType.Value.Name = "ComplexOverride";
            iComplexOverrideType.Value.Group = iComplexOverrideType.Value.ObjectID;
            MyAddObject(Standard.ComplexOverrideTypeID, iComplexOverrideType);
            /* Class */
            InitObjectType(iTypeClass);
            iTypeClass.Value.PrebuiltType = typeof(VELNENEX.Core.Types.Type).FullName;
            iTypeClass.Value.BaseType = Standard.ObjectClassID;
            iTypeClass.Value.Name = "Type";
            iTypeClass.Value.Group = iTypeClass.Value.ObjectID;
            MyAddObject(Standard.TypeClassID, iTypeClass);
            /* Container */
            InitObjectType(iArrayClass);
            iArrayClass.Value.PrebuiltType = typeof(VELNENEX.Core.Types.Container).FullName;
            iArrayClass.Value.BaseType = Standard.TypeClassID;
            iArrayClass.Value.Name = "Container";
            iArrayClass.Value.Group = iArrayClass.Value.ObjectID;
            MyAddObject(Standard.ArrayClassID, iArrayClass);

            InitContainerType(iContainerInterface);
            // Container types get a Name, a Group and a ComponentType, but no PrebuiltType or
            // BaseType.
            iContainerInterface.Value.Name = "Container<Interface>";
            iContainerInterface.Value.Group = iContainerInterface.Value.ObjectID;
            // ComponentType is now also set by ID, next to the _ComponentType object link from the
            // first pass.
            iContainerInterface.Value.ComponentType = VELNENEX.Core.Types.Interface._ClassID;

            InitContainerType(iContainerInterfaceType);
            iContainerInterfaceType.Value.Name = "Container<InterfaceField>";
            iContainerInterfaceType.Value.Group = iContainerInterfaceType.Value.ObjectID;
            iContainerInterfaceType.Value.ComponentType = InterfaceField._ClassID;
            MyAddObject(iContainerInterfaceType._Value.ObjectID, iContainerInterfaceType);

            InitContainerType(iArrayContainerComplexFieldType);
            iArrayContainerComplexFieldType.Value.Name = "Container<ComplexField>";
            iArrayContainerComplexFieldType.Value.Group = iArrayContainerComplexFieldType.Value.ObjectID;
            iArrayContainerComplexFieldType.Value.ComponentType = Standard.ComplexFieldTypeID;
            MyAddObject(Standard.ArrayComplexFieldTypeTypeID, iArrayContainerComplexFieldType);

            InitContainerType(iArrayContainerComplexOverrideType);
            iArrayContainerComplexOverrideType.Value.Name = "Container<ComplexOverride>";
            iArrayContainerComplexOverrideType.Value.Group = iArrayContainerComplexOverrideType.Value.ObjectID;
            iArrayContainerComplexOverrideType.Value.ComponentType = Standard.ComplexOverrideTypeID;
            MyAddObject(Standard.ArrayComplexOverrideTypeTypeID, iArrayContainerComplexOverrideType);
            /* Parameter */
            InitComplexType(iParameterType);
            iParameterType.Value.PrebuiltType = typeof(VELNENEX.Core.Types.Parameter).FullName;
            iParameterType.Value.BaseType = Standard.NullObjectID;
            iParameterType.Value.Name = "Parameter";
            iParameterType.Value.Group = iParameterType.Value.ObjectID;
            MyAddObject(Standard.ParameterTypeID, iParameterType);

            InitContainerType(iParameterContainerTypeType);
            iParameterContainerTypeType.Value.Name = "Container<Parameter>";
            iParameterContainerTypeType.Value.Group = iParameterContainerTypeType.Value.ObjectID;
            iParameterContainerTypeType.Value.ComponentType = Standard.ParameterTypeID;
            MyAddObject(Standard.ParameterContainerTypeID, iParameterContainerTypeType);
            /* Function.Prototype */
            InitComplexType(iFunctionBaseType);
            iFunctionBaseType.Value.PrebuiltType = typeof(VELNENEX.Core.Types.FunctionBase).FullName;
            iFunctionBaseType.Value.BaseType = Standard.NullObjectID;
            iFunctionBaseType.Value.Name = "FunctionBase";
            iFunctionBaseType.Value.Group = iFunctionBaseType.Value.ObjectID;
            MyAddObject(Standard.FunctionBaseTypeID, iFunctionBaseType);
            /* Function */
            InitComplexType(iFunctionType);
            iFunctionType.Value.PrebuiltType = typeof(VELNENEX.Core.Types.Function).FullName;
            // Function and Intrinsic both derive from FunctionBase.
            iFunctionType.Value.BaseType = Standard.FunctionBaseTypeID;
            iFunctionType.Value.Name = "Function";
            iFunctionType.Value.Group = iFunctionType.Value.ObjectID;
            MyAddObject(Standard.FunctionTypeID, iFunctionType);
            /* Intrinsic */
            InitComplexType(iIntrinsicType);
            iIntrinsicType.Value.PrebuiltType = typeof(VELNENEX.Core.Types.Intrinsic).FullName;
            iIntrinsicType.Value.BaseType = Standard.FunctionBaseTypeID;
            iIntrinsicType.Value.Name = "Intrinsic";
            iIntrinsicType.Value.Group = iIntrinsicType.Value.ObjectID;
            MyAddObject(Standard.IntrinsicTypeID, iIntrinsicType);

            InitContainerType(iFunctionContainerType);
            iFunctionContainerType.Value.Name = "Container<Function>";
            iFunctionContainerType.Value.Group = iFunctionContainerType.Value.ObjectID;
            // The Functions container's component is FunctionBase, so it can hold either kind.
            iFunctionContainerType.Value.ComponentType = Standard.FunctionBaseTypeID;
            MyAddObject(Standard.FunctionContainerTypeID, iFunctionContainerType);

            /* Complete Derived Fields */

            /* Object */
            InitObjectType(iObject);
            // Object is its own group class, the end of the GroupClass chain.
            iObject.Value.PrebuiltType = typeof(Core.Object).FullName;
            iObject.Value.BaseType = Standard.NullObjectID;
            iObject.Value.Name = "Object";
            iObject.Value.Group = iObject.Value.ObjectID;
            iObject.Value.GroupClass = iObject.Value.ObjectID;
            MyAddObject(Standard.ObjectClassID, iObject);

            InitContainerType(iContainerObjectType);
            iContainerObjectType.Value.Name = "Container<Object>";
            iContainerObjectType.Value.Group = iContainerObjectType.Value.ObjectID;
            iContainerObjectType.Value.ComponentType = Standard.ObjectClassID;
            MyAddObject(Standard.ContainerObjectTypeTypeID, iContainerObjectType);

            InitComplexType(iSimpleIconType);
            iSimpleIconType.Value.PrebuiltType = typeof(VELNENEX.Core.Types.SimpleIcon).FullName;
            iSimpleIconType.Value.BaseType = Standard.NullObjectID;
            iSimpleIconType.Value.Name = "SimpleIcon";
            iSimpleIconType.Value.Group = iSimpleIconType.Value.ObjectID;
            MyAddObject(Standard.SimpleIconTypeID, iSimpleIconType);

            InitContainerType(iContainerSimpleIconType);
            iContainerSimpleIconType.Value.Name = "Container<SimpleIcon>";
            iContainerSimpleIconType.Value.Group = iContainerSimpleIconType.Value.ObjectID;
            iContainerSimpleIconType.Value.ComponentType = Standard.SimpleIconTypeID;
            MyAddObject(Standard.ContainerSimpleIconTypeID, iContainerSimpleIconType);

            InitObjectType(iIconClass);
            iIconClass.Value.PrebuiltType = iIconClass.Value._UnderlyingType.FullName;
            iIconClass.Value.BaseType = Standard.ObjectClassID;
            iIconClass.Value.Name = "Icon";
            iIconClass.Value.Group = iIconClass.Value.ObjectID;
            MyAddObject(Standard.IconTypeID, iIconClass);

            /* Int32 */
            InitObjectType(iInt32Class);
            // Like every primitive class that follows, Int32 derives from Type.
            iInt32Class.Value.PrebuiltType = iInt32Class.Value._UnderlyingType.FullName;
            iInt32Class.Value.BaseType = Standard.TypeClassID;
            iInt32Class.Value.Name = "Int32";
            iInt32Class.Value.Group = iInt32Class.Value.ObjectID;
            MyAddObject(Standard.Int32ClassID, iInt32Class);
            // The repository keeps a direct reference to the standard Int32, Bool and String types
            // for use without a lookup.
            repository.StandardInt32Type = iInt32Type._Value as VELNENEX.Core.Types.Type;
            // Cast to Object to reach ObjectID, Name and Group on the type object.
            Object base_int32 = iInt32Type._Value as Object;
            // The type object's ID is set explicitly before registration, so it is registered
            // under Int32TypeID.
            base_int32.ObjectID = Standard.Int32TypeID;
            base_int32.Name = "Int32";
            base_int32.Group = base_int32.ObjectID;
            MyAddObject(base_int32.ObjectID, iInt32Type);
            /* Int64 */
            ObjectProperty<ObjectType> iInt64Class = new ObjectProperty<ObjectType>(repository, Standard.Int64ClassID,
                Standard.ObjectTypeID, iObjectType.Value);
            // Int64 is built later than the first-pass primitives. Its class is made here, and its
            // type object through createObject, which during Initialize creates it locally.
            iInt64Class.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Int64);
            iInt64Class.Value.PrebuiltType = iInt64Class.Value._UnderlyingType.FullName;
            iInt64Class.Value.BaseType = Standard.TypeClassID;
            iInt64Class.Value.Name = "Int64";
            iInt64Class.Value.Group = iInt64Class.Value.ObjectID;
            MyAddObject(Standard.Int64ClassID, iInt64Class);
            // The type object gets Int64ClassID as its class and Int64TypeID as its ID, so no
            // ObjectID assignment follows.
            IComplexProperty i64Type =
                repository.createObject(Standard.Int64ClassID, Standard.Int64TypeID, false);
            Object base_int64 = i64Type.ComplexValue as Object;
            base_int64.Name = "Int64";
            base_int64.Group = base_int64.ObjectID;
            /* UInt32 */
            ObjectProperty<ObjectType> iUInt32Class = new ObjectProperty<ObjectType>(repository, Standard.UInt32ClassID,
                Standard.ObjectTypeID, iObjectType.Value);
            iUInt32Class.Value._UnderlyingType = typeof(VELNENEX.Core.Types.UInt32);
            iUInt32Class.Value.PrebuiltType = iUInt32Class.Value._UnderlyingType.FullName;
            iUInt32Class.Value.BaseType = Standard.TypeClassID;
            iUInt32Class.Value.Name = "UInt32";
            iUInt32Class.Value.Group = iUInt32Class.Value.ObjectID;
            MyAddObject(Standard.UInt32ClassID, iUInt32Class);
            // UInt32 repeats the Int64 pattern: a direct class object, then a type object from
            // createObject.
            IComplexProperty u32Type =
                repository.createObject(Standard.UInt32ClassID, Standard.UInt32TypeID, false);
            Object base_u32 = u32Type.ComplexValue as Object;
            base_u32.Name = "UInt32";
            base_u32.Group = base_u32.ObjectID;
            /* UInt64 */
            ObjectProperty<ObjectType> iUInt64Class = new ObjectProperty<ObjectType>(repository, Standard.UInt64ClassID,
                Standard.ObjectTypeID, iObjectType.Value);
            iUInt64Class.Value._UnderlyingType = typeof(VELNENEX.Core.Types.UInt64);
            iUInt64Class.Value.PrebuiltType = iUInt64Class.Value._UnderlyingType.FullName;
            iUInt64Class.Value.BaseType = Standard.TypeClassID;
            iUInt64Class.Value.Name = "UInt64";
            iUInt64Class.Value.Group = iUInt64Class.Value.ObjectID;
            MyAddObject(Standard.UInt64ClassID, iUInt64Class);
            // UInt64 repeats the same pattern.
            IComplexProperty u64Type =
                repository.createObject(Standard.UInt64ClassID, Standard.UInt64TypeID, false);
            Object base_u64 = u64Type.ComplexValue as Object;
            base_u64.Name = "UInt64";
            base_u64.Group = base_u64.ObjectID;
            /* Float */
            ObjectProperty<VELNENEX.Core.Types.ObjectType> iFloatClass = new ObjectProperty<ObjectType>(repository,
                Standard.FloatClassID, Standard.ObjectTypeID, iObjectType.Value);
            iFloatClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Float);
            iFloatClass.Value.PrebuiltType = iFloatClass.Value._UnderlyingType.FullName;
            iFloatClass.Value.BaseType = Standard.TypeClassID;
            iFloatClass.Value.Name = "Float";
            iFloatClass.Value.Group = iFloatClass.Value.ObjectID;
            MyAddObject(Standard.FloatClassID, iFloatClass);
            // Float's type object comes from create<Float> instead of createObject, which returns
            // the typed value directly.
            VELNENEX.Core.Types.Float iFloatType = repository.create<Core.Types.Float>(Standard.FloatClassID, Standard.FloatTypeID, false);
            Object base_float = (Object)iFloatType;
            base_float.Name = "Float";
            base_float.Group = base_float.ObjectID;
            /* Double */
            ObjectProperty<ObjectType> iDoubleClass = new ObjectProperty<ObjectType>(repository, Standard.DoubleClassID,
                 Standard.ObjectTypeID, iObjectType.Value);
            iDoubleClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Double);
            iDoubleClass.Value.PrebuiltType = iDoubleClass.Value._UnderlyingType.FullName;
            iDoubleClass.Value.BaseType = Standard.TypeClassID;
            iDoubleClass.Value.Name = "Double";
            iDoubleClass.Value.Group = iDoubleClass.Value.ObjectID;
            MyAddObject(Standard.DoubleClassID, iDoubleClass);
            // Double returns to createObject, like Int64.
            IComplexProperty iDoubleType =
                repository.createObject(Standard.DoubleClassID, Standard.DoubleTypeID, false);
            Object base_double = iDoubleType.ComplexValue as Object;
            base_double.Name = "Double";
            base_double.Group = base_double.ObjectID;
            /* Bool */
            iBoolClass.Value.PrebuiltType = iBoolClass.Value._UnderlyingType.FullName;
            iBoolClass.Value.BaseType = Standard.TypeClassID;
            iBoolClass.Value.Name = "Bool";
            iBoolClass.Value.Group = iBoolClass.Value.ObjectID;
            MyAddObject(Standard.BoolClassID, iBoolClass);
            // Bool and String reuse the objects built in the first pass, since _BooleanType and
            // _StringType already point at them. Only their IDs and names are finalised here.
            repository.StandardBoolType = iBoolType._Value as VELNENEX.Core.Types.Type;
            Object base_bool = iBoolType._Value as Object;
            // The first-pass Bool object gets its ID assigned before filing, as Int32's did.
            base_bool.ObjectID = Standard.BoolTypeID;
            base_bool.Name = "Bool";
            base_bool.Group = base_bool.ObjectID;
            MyAddObject(base_bool.ObjectID, iBoolType);
            /* String */
            iStringClass.Value.PrebuiltType = iStringClass.Value._UnderlyingType.FullName;
            iStringClass.Value.BaseType = Standard.TypeClassID;
            iStringClass.Value.Name = "String";
            iStringClass.Value.Group = iStringClass.Value.ObjectID;
            MyAddObject(Standard.StringClassID, iStringClass);
            repository.StandardStringType = iStringType._Value as VELNENEX.Core.Types.Type;
            Object base_string = iStringType._Value as Object;
            base_string.ObjectID = Standard.StringTypeID;
            base_string.Name = "String";
            base_string.Group = base_string.ObjectID;
            MyAddObject(base_string.ObjectID, iStringType);
            /* Blob */
            iBlobClass.Value.PrebuiltType = iBlobClass.Value._UnderlyingType.FullName;
            iBlobClass.Value.BaseType = Standard.TypeClassID;
            iBlobClass.Value.Name = "Blob";
            iBlobClass.Value.Group = iBlobClass.Value.ObjectID;
            MyAddObject(Standard.BlobClassID, iBlobClass);
            // Blob also reuses its first-pass type object.
            Object base_blob = iBlobType._Value as Object;
            base_blob.ObjectID = Standard.BlobTypeID;
            base_blob.Name = "Blob";
            base_blob.Group = base_blob.ObjectID;
            MyAddObject(base_blob.ObjectID, iBlobType);
            /* DateTime */
            iDateTimeClass.Value.PrebuiltType = iDateTimeClass.Value._UnderlyingType.FullName;
            iDateTimeClass.Value.BaseType = Standard.TypeClassID;
            iDateTimeClass.Value.Name = "DateTime";
            iDateTimeClass.Value.Group = iDateTimeClass.Value.ObjectID;
            MyAddObject(Standard.DateTimeClassID, iDateTimeClass);
            Object base_DateTime = iDateTimeType._Value as Object;
            base_DateTime.ObjectID = Standard.DateTimeTypeID;
            base_DateTime.Name = "DateTime";
            base_DateTime.Group = base_DateTime.ObjectID;
            MyAddObject(base_DateTime.ObjectID, iDateTimeType);
            /* TimeSpan */
            iTimeSpanClass.Value.PrebuiltType = iTimeSpanClass.Value._UnderlyingType.FullName;
            iTimeSpanClass.Value.BaseType = Standard.TypeClassID;
            iTimeSpanClass.Value.Name = "TimeSpan";
            iTimeSpanClass.Value.Group = iTimeSpanClass.Value.ObjectID;
            MyAddObject(Standard.TimeSpanClassID, iTimeSpanClass);
            Object base_TimeSpan = iTimeSpanType._Value as Object;
            base_TimeSpan.ObjectID = Standard.TimeSpanTypeID;
            base_TimeSpan.Name = "TimeSpan";
            base_TimeSpan.Group = base_TimeSpan.ObjectID;
            MyAddObject(base_TimeSpan.ObjectID, iTimeSpanType);
            /* ID */
            iIDClass.Value.PrebuiltType = iIDClass.Value._UnderlyingType.FullName;
            iIDClass.Value.BaseType = Standard.TypeClassID;
            iIDClass.Value.Name = "ID";
            iIDClass.Value.Group = iIDClass.Value.ObjectID;
            MyAddObject(Standard.IDClassID, iIDClass);
            Object base_ID = iIDType._Value as Object;
            base_ID.ObjectID = Standard.IDTypeID;
            base_ID.Name = "ID";
            base_ID.Group = base_ID.ObjectID;
            MyAddObject(base_ID.ObjectID, iIDType);
            /* FieldID */
            iFieldIDClass.Value.PrebuiltType = iFieldIDClass.Value._UnderlyingType.FullName;
            // FieldID derives from ID, not directly from Type.
            iFieldIDClass.Value.BaseType = Standard.IDClassID;
            iFieldIDClass.Value.Name = "FieldID";
            iFieldIDClass.Value.Group = iFieldIDClass.Value.ObjectID;
            MyAddObject(Standard.FieldIDClassID, iFieldIDClass);
            Object base_FieldID = iFieldIDType._Value as Object;
            base_FieldID.ObjectID = Standard.FieldIDTypeID;
            base_FieldID.Name = "FieldID";
            base_FieldID.Group = base_FieldID.ObjectID;
            MyAddObject(base_FieldID.ObjectID, iFieldIDType);
            /* OverrideFieldID */
            iOverrideFieldIDClass.Value.PrebuiltType = iOverrideFieldIDClass.Value._UnderlyingType.FullName;
            // OverrideFieldID also derives from ID.
            iOverrideFieldIDClass.Value.BaseType = Standard.IDClassID;
            iOverrideFieldIDClass.Value.Name = "OverrideFieldID";
            iOverrideFieldIDClass.Value.Group = iOverrideFieldIDClass.Value.ObjectID;
            MyAddObject(Standard.OverrideFieldIDClassID, iOverrideFieldIDClass);
            Object base_OverrideFieldID = iOverrideFieldIDType._Value as Object;
            base_OverrideFieldID.ObjectID = Standard.OverrideFieldIDTypeID;
            base_OverrideFieldID.Name = "OverrideFieldID";
            base_OverrideFieldID.Group = base_OverrideFieldID.ObjectID;
            MyAddObject(base_OverrideFieldID.ObjectID, iOverrideFieldIDType);
            /* Dictionary */
            iDictionaryClass.Value.PrebuiltType = iDictionaryClass.Value._UnderlyingType.FullName;
            iDictionaryClass.Value.BaseType = Standard.ObjectClassID;
            // The Dictionary class is named "Folder" and CappedDictionary "CappedFolder", so the
            // displayed names differ from the C# names.
            iDictionaryClass.Value.Name = "Folder";
            iDictionaryClass.Value.Group = iDictionaryClass.Value.ObjectID;
            MyAddObject(Standard.DictionaryClassID, iDictionaryClass);
            /* CappedDictionary */
            iCappedDictionaryClass.Value.PrebuiltType = iCappedDictionaryClass.Value._UnderlyingType.FullName;
            // CappedFolder derives from Folder.
            iCappedDictionaryClass.Value.BaseType = Standard.DictionaryClassID;
            iCappedDictionaryClass.Value.Name = "CappedFolder";
            iCappedDictionaryClass.Value.Group = iCappedDictionaryClass.Value.ObjectID;
            MyAddObject(Standard.CappedDictionaryClassID, iCappedDictionaryClass);
            /* Identifier */
            iIdentifierClass.Value.PrebuiltType = iIdentifierClass.Value._UnderlyingType.FullName;
            // Identifier derives from Dictionary, so identifiers, Tool and User below can
            // themselves hold objects.
            iIdentifierClass.Value.BaseType = Standard.DictionaryClassID;
            iIdentifierClass.Value.Name = "Identifier";
            iIdentifierClass.Value.Group = iIdentifierClass.Value.ObjectID;
            MyAddObject(Standard.IdentifierClassID, iIdentifierClass);
            // The ID is set explicitly before registration so the container is registered under
            // its standard ID.
            iContainerIdentifierType.Value.ObjectID = Standard.ContainerIdentifierTypeID;
            // The name Container<Identifier> matches the component type.
            iContainerIdentifierType.Value.Name = "Container<Identifier>";
            iContainerIdentifierType.Value.Group = iContainerIdentifierType.Value.ObjectID;
            iContainerIdentifierType.Value.ComponentType = Standard.IdentifierClassID;
            MyAddObject(Standard.ContainerIdentifierTypeID, iContainerIdentifierType);
            /* Container<Folder> */
            iContainerDictType.Value.ObjectID = Standard.ContainerDictionaryTypeID;
            // Here the name says Dictionary, while the class it holds is named Folder.
            iContainerDictType.Value.Name = "Container<Dictionary>";
            iContainerDictType.Value.Group = iContainerDictType.Value.ObjectID;
            iContainerDictType.Value.ComponentType = Standard.DictionaryClassID;
            MyAddObject(Standard.ContainerDictionaryTypeID, iContainerDictType);
            /* ObjectFlag */
            objectFlagClass.Value.PrebuiltType = objectFlagClass.Value._UnderlyingType.FullName;
            objectFlagClass.Value.BaseType = Standard.ObjectClassID;
            objectFlagClass.Value.Name = "ObjectFlag";
            objectFlagClass.Value.Group = objectFlagClass.Value.ObjectID;
            MyAddObject(ObjectFlag._ClassID, objectFlagClass);
            // The ID is assigned before filing, as for the identifier and dictionary containers.
            objectFlagArray.Value.ObjectID = ObjectFlag._ContainerTypeID;
            objectFlagArray.Value.Name = "Container<ObjectFlag>";
            objectFlagArray.Value.Group = objectFlagArray.Value.ObjectID;
            objectFlagArray.Value.ComponentType = ObjectFlag._ClassID;
            MyAddObject(ObjectFlag._ContainerTypeID, objectFlagArray);

            /* HashedString */

            VELNENEX.Core.Types.ObjectType hashedStringClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, VELNENEX.Core.Types.HashedString._ClassID, false);
            hashedStringClass._UnderlyingType = typeof(VELNENEX.Core.Types.HashedString);
            // The HashedString class derives from the String class.
            hashedStringClass.BaseType = Standard.StringClassID;
            hashedStringClass.Name = "HashedString";
            hashedStringClass.Group = hashedStringClass.ObjectID;
            // The HashedString type object is an instance of the HashedString class, which derives
            // from String. Authentication's Password field below is typed by it.
            VELNENEX.Core.Types.Type hashedStringType = repository.create<VELNENEX.Core.Types.Type>(hashedStringClass.ObjectID,
                VELNENEX.Core.Types.HashedString._TypeID, false);
            hashedStringType.Name = "HashedString";
            // PrebuiltType is taken from the CLR type's short Name, as for FieldReference in
            // InitializeUtilityObjects.
            hashedStringType.PrebuiltType = hashedStringType._UnderlyingType.Name;
            hashedStringType.Group = hashedStringType.ObjectID;

            /* Authentication */

            VELNENEX.Core.Types.ObjectType authenticationClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, Authentication._ClassID, false);
            authenticationClass._UnderlyingType = typeof(Authentication);
            authenticationClass.BaseType = Standard.ObjectClassID;
            authenticationClass.Name = "Authentication";
            authenticationClass.Group = authenticationClass.ObjectID;
            // Password's catalogue type is HashedString, although its CLR type is string.
            authenticationClass.AddField("Password", typeof(string), Core.Types.HashedString._TypeID,
                null, Authentication._fieldID_Password);

            ((IContainerBase)authenticationClass.Overrides).Extend(Standard.ComplexOverrideTypeID);
            // The override just appended is the last element. Its Name expression is the constant
            // string "Authentication".
            Core.ComplexOverride authenticationNameOverride = authenticationClass.Overrides[authenticationClass.Overrides.Count - 1];
            authenticationNameOverride.BaseField = VELNENEX.Core.Object._fieldID_Name;
            authenticationNameOverride.Expression = "\"Authentication\"";

            /* Tool */

            VELNENEX.Core.Types.ObjectType toolClass =
                repository.create<VELNENEX.Core.Types.ObjectType>(Standard.ObjectTypeID, Standard.ToolClassID, false);
            // Tool derives from Identifier. It is also the class of the root Standard folder
            // created in InitializeStandardDictionaries.
            toolClass._UnderlyingType = typeof(Tool);
            toolClass.BaseType = Standard.IdentifierClassID;
            toolClass.Name = "Tool";
            toolClass.Group = toolClass.ObjectID;

            /* User */

            VELNENEX.Core.Types.ObjectType userClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, User._ClassID, false);
            userClass._UnderlyingType = typeof(User);
            // User derives from Tool, which derives from Identifier. A user is therefore also an
            // identifier that access lists can name.
            userClass.BaseType = Standard.ToolClassID;
            userClass.Name = "User";
            userClass.Group = userClass.ObjectID;
            // A user refers to its Authentication object by ID.
            userClass.AddField("Authentication", typeof(ObjectID), VELNENEX.Core.Authentication._ClassID,
                null, User._fieldID_Authentication);

            /* ACL */
            iACLClass.Value.PrebuiltType = iACLClass.Value._UnderlyingType.FullName;
            // ACL is completed only now, after the bootstrap objects whose ACL header property is
            // typed by _ACLClass.
            iACLClass.Value.BaseType = Standard.ObjectClassID;
            iACLClass.Value.Name = "ACL";
            iACLClass.Value.Group = iACLClass.Value.ObjectID;
            MyAddObject(Standard.ACLClassID, iACLClass);

            /* KeyValue */
            VELNENEX.Core.Types.ObjectType keyValueClass = repository.create<VELNENEX.Core.Types.ObjectType>(
                Standard.ObjectTypeID, KeyValue._ClassID, false);
            keyValueClass._UnderlyingType = typeof(KeyValue);
            keyValueClass.BaseType = Standard.ObjectClassID;
            keyValueClass.Name = "KeyValue";
            keyValueClass.Group = keyValueClass.ObjectID;
            // The Key and Value definitions are kept in static members of KeyValue.
            KeyValue._field_Key = keyValueClass.AddField("Key", typeof(ObjectID), Standard.ObjectClassID, null, KeyValue._fieldID_Key);
            KeyValue._field_Value = keyValueClass.AddField("Value", typeof(ObjectID), Standard.ObjectClassID, null, KeyValue._fieldID_Value);

            /* Rights */
            VELNENEX.Core.Types.ObjectType rightsClass = repository.create<VELNENEX.Core.Types.ObjectType>(
            Standard.ObjectTypeID, Standard.RightsClassID, false);
            rightsClass._UnderlyingType = typeof(Rights);
            rightsClass.BaseType = Standard.ObjectClassID;
            rightsClass.Name = "Rights";
            rightsClass.Group = rightsClass.ObjectID;
            // Allowed holds identifier IDs, the same kind of container ACL.Read and ACL.Write use.
            Rights._field_Allowed = rightsClass.AddField(
                "Allowed", typeof(ContainerValue<IValueProperty<ObjectID>>), Standard.ContainerIdentifierTypeID, null, Rights._fieldID_Allowed);

            /* Universal */
            ObjectProperty<ObjectType> universalClass = new ObjectProperty<ObjectType>(repository, Standard.UniversalClassID,
                Standard.ObjectTypeID, iObjectType.Value);
            // The Universal class is built like Int64, through a direct ObjectProperty without the
            // _ObjectType argument.
            universalClass.Value._UnderlyingType = typeof(VELNENEX.Core.Types.Universal);
            universalClass.Value.PrebuiltType = universalClass.Value._UnderlyingType.FullName;
            universalClass.Value.BaseType = Standard.TypeClassID;
            universalClass.Value.Name = "Universal";
            universalClass.Value.Group = universalClass.Value.ObjectID;
            MyAddObject(Standard.UniversalClassID, universalClass);
            // The Universal type is built directly like the first-pass primitives, not through
            // createObject.
            ObjectProperty<VELNENEX.Core.Types.Universal> universalType = new ObjectProperty<VELNENEX.Core.Types.Universal>
                (this, Standard.UniversalTypeID, Standard.UniversalClassID, universalClass.Value);
            universalType.Value.Name = "Universal";
            universalType.Value.Group = universalType.Value.ObjectID;
            MyAddObject(universalType.Value.ObjectID, universalType);
        }
        /// <summary>
        /// Creates the folder tree and files the core classes and types built by
        /// InitializeStandardObjects. Later Initialize* steps find these folders by their fixed
        /// IDs, so this must run before them. Any ID filed here that is not yet a local object is
        /// skipped by AddDictionary.
        /// </summary>
        private void InitializeStandardDictionaries()
        {
            IRepository repository = this;
            // The root folder is created with the Tool class, not the Dictionary class.
            Dictionary SystemDict = repository.create<Dictionary>(Standard.ToolClassID, Standard.SystemDictionaryID, false);
            // The root folder is named Standard, and every other folder is nested under it
            // directly or indirectly.
            SystemDict.Name = "Standard";
            // The root is its own parent. Nothing files it elsewhere, so walking up the Parent
            // chain ends here.
            SystemDict.Parent = SystemDict.ObjectID;
            SystemDict.Group = SystemDict.ObjectID;

            // Every folder below the root is created with the Dictionary class.
            Dictionary newClassDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.ClassesDictionaryID, false);
            newClassDict.Name = "Classes";
            newClassDict.Group = newClassDict.ObjectID;
            // This Internal folder, under Classes, holds the internal classes. A second folder
            // named Internal sits under Types.
            Dictionary PrivateClassesDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.InternClassesDictionaryID, false);
            PrivateClassesDict.Name = "Internal";
            PrivateClassesDict.Group = PrivateClassesDict.ObjectID;
            Dictionary newTypeClassesDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.TypeClassesDictionaryID, false);
            newTypeClassesDict.Name = "TypeClasses";
            newTypeClassesDict.Group = newTypeClassesDict.ObjectID;
            Dictionary newTypesDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.TypesDictionaryID, false);
            newTypesDict.Name = "Types";
            newTypesDict.Group = newTypesDict.ObjectID;
            // The second Internal folder, with a GUID literal that InitializeUtilityObjects
            // repeats to find it.
            Dictionary InternalTypes = repository.create<Dictionary>(Standard.DictionaryClassID,
                new ObjectID("F1CDB7E9-40CD-4B74-A6A6-27CD0BD42D1D"), false);
            InternalTypes.Name = "Internal";
            InternalTypes.Group = InternalTypes.ObjectID;
            Dictionary StatusDict = repository.create<Dictionary>(Standard.DictionaryClassID, VELNENEX.Core.Status.Status._StatusDictID, false);
            StatusDict.Name = "Status";
            StatusDict.Group = StatusDict.ObjectID;
            // Actions and the action Classes folder use GUID literals that are repeated in
            // InitializeUtilityObjects.
            Dictionary ActionsDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("C6EAAFD0-270A-45D8-9063-B9F7A344F8F2"), false);
            ActionsDict.Name = "Actions";
            ActionsDict.Group = ActionsDict.ObjectID;
            Dictionary ActionClassesDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("023F54C5-96BD-46F1-9211-D643DE0CAE1B"), false);
            ActionClassesDict.Name = "Classes";
            ActionClassesDict.Group = ActionClassesDict.ObjectID;
            // The Resource folders' GUIDs are repeated in InitializeResources.
            Dictionary ResourceDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("D518A35D-AA72-4D23-B2CD-BD252EAA0725"), false);
            ResourceDict.Name = "Resource";
            ResourceDict.Group = ResourceDict.ObjectID;
            Dictionary ResourceClassesDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("31B5C741-2618-4A20-923A-70EAB794A1B1"), false);
            ResourceClassesDict.Name = "Classes";
            ResourceClassesDict.Group = ResourceClassesDict.ObjectID;
            Dictionary ResourceTypesDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("2B34B269-2EBE-48CA-81EB-0F6898EB19BD"), false);
            ResourceTypesDict.Name = "Types";
            ResourceTypesDict.Group = ResourceTypesDict.ObjectID;
            Dictionary ResourceValuesDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("945AA449-486D-4B58-B717-68D2ECB09CFC"), false);
            ResourceValuesDict.Name = "Values";
            ResourceValuesDict.Group = ResourceValuesDict.ObjectID;
            Dictionary ResourceIdentitiesDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("CCA282DA-4843-4499-B21F-AB3B8903F6F5"), false);
            ResourceIdentitiesDict.Name = "Identities";
            ResourceIdentitiesDict.Group = ResourceIdentitiesDict.ObjectID;

            // The Authorization folder. InitializeACL files the access lists and Rights here.
            Dictionary authDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.AuthDictionaryID, false);
            authDict.Name = "Authorization";
            authDict.Group = authDict.ObjectID;
            // The Data folder, used by InitializeData.
            Dictionary dataDict = repository.create<Dictionary>(Standard.DictionaryClassID, new ObjectID("6DDE5323-D51A-40D0-91E7-7ABB8A341272"), false);
            dataDict.Name = "Data";
            dataDict.Group = dataDict.ObjectID;

            // The World identifier that the predefined ACLs and Rights grant access to. It is
            // filed in the Authorization folder.
            Identifier worldUser = repository.create<Identifier>(Standard.IdentifierClassID, Standard.WorldIdentifierID, false);
            worldUser.Name = "World";
            // World is created now, before the access lists that name it.
            worldUser.Group = worldUser.ObjectID;

            // The Configuration folder, in which Styles is nested.
            Dictionary confDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.ConfDictionaryID, false);
            confDict.Name = "Configuration";
            confDict.Group = confDict.ObjectID;
            Dictionary stylesDict = repository.create<Dictionary>(Standard.DictionaryClassID, Standard.StylesDictionaryID, false);
            stylesDict.Name = "Styles";
            stylesDict.Group = stylesDict.ObjectID;

            // The ObjectFlags folder, whose GUID is repeated in InitializeObjectFlags.
            Dictionary ObjectFlags = repository.create<Dictionary>(Standard.DictionaryClassID,
                new ObjectID("102164BC-EAB1-42F1-8AA4-A9D31826C818"), false);
            ObjectFlags.Name = "ObjectFlags";
            ObjectFlags.Group = ObjectFlags.ObjectID;

            // Folders are nested only after all of them exist. Each AddDictionary call here
            // re-parents the child to the folder it is filed in.
            AddDictionary(SystemDict, newClassDict.ObjectID);
            AddDictionary(SystemDict, newTypesDict.ObjectID);
            AddDictionary(SystemDict, authDict.ObjectID);
            AddDictionary(SystemDict, dataDict.ObjectID);
            AddDictionary(SystemDict, StatusDict.ObjectID);
            AddDictionary(SystemDict, ObjectFlags.ObjectID);
            AddDictionary(SystemDict, ActionsDict.ObjectID);
            // The action Classes folder nests under Actions rather than under the root.
            AddDictionary(ActionsDict, ActionClassesDict.ObjectID);
            AddDictionary(SystemDict, ResourceDict.ObjectID);
            AddDictionary(ResourceDict, ResourceClassesDict.ObjectID);
            AddDictionary(ResourceDict, ResourceTypesDict.ObjectID);
            AddDictionary(ResourceDict, ResourceValuesDict.ObjectID);
            // Resource gets four sub-folders: Classes, Types, Values and Identities.
            AddDictionary(ResourceDict, ResourceIdentitiesDict.ObjectID);

            AddDictionary(newClassDict, newTypeClassesDict.ObjectID);
            AddDictionary(newClassDict, PrivateClassesDict.ObjectID);
            AddDictionary(newTypesDict, InternalTypes.ObjectID);
            // World's Parent becomes the Authorization folder.
            AddDictionary(authDict, worldUser.ObjectID);

            AddDictionary(SystemDict, confDict.ObjectID);
            AddDictionary(confDict, stylesDict.ObjectID);

            // The core classes are filed now. ObjectType is among them, although it is its own
            // class.
            AddDictionary(newClassDict, Standard.ObjectTypeID);
            AddDictionary(newClassDict, Standard.ComplexTypeID);
            AddDictionary(newClassDict, Standard.TypeClassID);
            AddDictionary(newClassDict, Standard.ArrayClassID);
            AddDictionary(newClassDict, Standard.ObjectClassID);

            // Each primitive class goes under TypeClasses, and its type object under Types below.
            AddDictionary(newTypeClassesDict, Standard.Int32ClassID);
            AddDictionary(newTypeClassesDict, Standard.Int64ClassID);
            AddDictionary(newTypeClassesDict, Standard.UInt32ClassID);
            AddDictionary(newTypeClassesDict, Standard.UInt64ClassID);
            AddDictionary(newTypeClassesDict, Standard.FloatClassID);
            AddDictionary(newTypeClassesDict, Standard.DoubleClassID);
            AddDictionary(newTypeClassesDict, Standard.BoolClassID);
            AddDictionary(newTypeClassesDict, Standard.StringClassID);
            AddDictionary(newTypeClassesDict, Standard.DateTimeClassID);
            AddDictionary(newTypeClassesDict, Standard.TimeSpanClassID);
            AddDictionary(newTypeClassesDict, Standard.UniversalClassID);
            AddDictionary(newTypeClassesDict, Standard.BlobClassID);
            // The ID, FieldID and OverrideFieldID classes go directly under Classes, not under
            // TypeClasses.
            AddDictionary(newClassDict, Standard.IDClassID);
            AddDictionary(newClassDict, Standard.FieldIDClassID);
            AddDictionary(newClassDict, Standard.OverrideFieldIDClassID);
            AddDictionary(newClassDict, Standard.DictionaryClassID);
            AddDictionary(newClassDict, Standard.CappedDictionaryClassID);
            AddDictionary(newClassDict, Standard.IdentifierClassID);
            AddDictionary(newClassDict, VELNENEX.Core.ImportOABase._ClassID);
            AddDictionary(newTypeClassesDict, VELNENEX.Core.Types.HashedString._ClassID);
            // HashedString follows the same split: the class under TypeClasses and the type under
            // Types.
            AddDictionary(newTypesDict, VELNENEX.Core.Types.HashedString._TypeID);
            // Authentication is filed as an internal class.
            AddDictionary(PrivateClassesDict, VELNENEX.Core.Authentication._ClassID);
            AddDictionary(newClassDict, Standard.ToolClassID);
            AddDictionary(newClassDict, VELNENEX.Core.User._ClassID);
            AddDictionary(newClassDict, Standard.SimpleIconTypeID);
            AddDictionary(newClassDict, Standard.IconTypeID);
            AddDictionary(newClassDict, KeyValue._ClassID);
            AddDictionary(newClassDict, Standard.ACLClassID);
            AddDictionary(newClassDict, Standard.RightsClassID);
            AddDictionary(newClassDict, VELNENEX.Core.Types.Interface._ClassID);

            // Fifteen type objects are filed here, and each one is filed only if it already exists
            // locally.
            AddDictionary(newTypesDict, Standard.Int32TypeID);
            AddDictionary(newTypesDict, Standard.Int64TypeID);
            AddDictionary(newTypesDict, Standard.UInt32TypeID);
            AddDictionary(newTypesDict, Standard.UInt64TypeID);
            AddDictionary(newTypesDict, Standard.FloatTypeID);
            AddDictionary(newTypesDict, Standard.DoubleTypeID);
            AddDictionary(newTypesDict, Standard.BoolTypeID);
            AddDictionary(newTypesDict, Standard.StringTypeID);
            AddDictionary(newTypesDict, Standard.UniversalTypeID);
            AddDictionary(newTypesDict, Standard.DateTimeTypeID);
            AddDictionary(newTypesDict, Standard.TimeSpanTypeID);
            AddDictionary(newTypesDict, Standard.BlobTypeID);
            AddDictionary(newTypesDict, Standard.IDTypeID);
            AddDictionary(newTypesDict, Standard.FieldIDTypeID);
            AddDictionary(newTypesDict, Standard.OverrideFieldIDTypeID);

            // The bootstrap container types go under Types/Internal.
            AddDictionary(InternalTypes, VELNENEX.Core.Types.Interface._ContainerTypeID);
            AddDictionary(InternalTypes, InterfaceField._ContainerTypeID);
            AddDictionary(InternalTypes, Standard.ArrayComplexFieldTypeTypeID);
            AddDictionary(InternalTypes, Standard.ArrayComplexOverrideTypeTypeID);
            AddDictionary(InternalTypes, Standard.ContainerObjectTypeTypeID);
            AddDictionary(InternalTypes, Standard.FunctionContainerTypeID);
            AddDictionary(InternalTypes, Standard.ParameterContainerTypeID);
            AddDictionary(InternalTypes, Standard.ContainerDictionaryTypeID);
            AddDictionary(InternalTypes, Standard.ContainerSimpleIconTypeID);

            // The value-like complex types InterfaceField, ComplexField, ComplexOverride,
            // SimpleIcon, Parameter, FunctionBase, Function and Intrinsic are filed as types
            // rather than classes.
            AddDictionary(newTypesDict, InterfaceField._ClassID);
            AddDictionary(newTypesDict, Standard.ComplexFieldTypeID);
            AddDictionary(newTypesDict, Standard.ComplexOverrideTypeID);
            AddDictionary(newTypesDict, Standard.SimpleIconTypeID);
            AddDictionary(newTypesDict, Standard.ParameterTypeID);
            AddDictionary(newTypesDict, Standard.FunctionBaseTypeID);
            AddDictionary(newTypesDict, Standard.FunctionTypeID);
            AddDictionary(newTypesDict, Standard.IntrinsicTypeID);

            // The ObjectFlag class goes into the ObjectFlags folder, where InitializeObjectFlags
            // later adds the Frozen flag.
            AddDictionary(ObjectFlags, ObjectFlag._ClassID);

            // Object's Usings gets the Types folder.
            ObjectType iObject = this.tryGet<ObjectType>(Standard.ObjectClassID);
            ((IContainerBase)iObject.Usings).Append(Standard.DictionaryClassID, Standard.TypesDictionaryID);
        }
    }
}
