/*
 * Freezes or unfreezes every object reachable from copy collections in a repository. The public
 * _SetCopyCollectionFrozen walks the object tree from a root through dictionary-held objects. For
 * each object that is an instance of this class's class ID, it calls the private overload, which
 * walks that collection's reference through groups and sets each object's _IsFrozen flag. Counts
 * of changed objects flow back to the outer walk, which saves in batches, calls the application's
 * _Tumalwas about once a second, and at the end logs a summary and saves once more. Groups is a
 * lazily created container of ObjectIDs.
 */
using System;
using System.Diagnostics;
using VELNENEX.Core.Types.Common;
using VELNENEX.Core.Types.Common.MCF;
using static VELNENEX.Core.Types.Type;
using VELNENEX.Core.Types.Value;

namespace VELNENEX.Core
{
	using System.Runtime.CompilerServices;

    public class CopyCollection : Link
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

        /// <summary>
        /// Hides the class ID inherited from Link, so _IsInstanceOf(_ClassID) matches this class
        /// rather than the base.
        /// </summary>
        new public const string _ClassIDString = "0fd7b486-0317-4940-8f9b-fd020a078f75";
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Groups = new Guid("f168b500-de61-45bf-ac5f-e3497e274743");
        /// <summary>
        /// Static field descriptor shared by all instances; it holds null until it is assigned
        /// through _field_Groups.
        /// </summary>
        internal static ComplexField _m_field_Groups = null;
        [ComplexContainerValueProperty(Type = Types.Collections.Collection.PROPERTY_TYPE_ID_STRING
            , CollectionType = "System.Collections.ObjectModel.Collection`1[[VELNENEX.Core.ObjectID, VELNENEX.Core, Version=1.0.8535.27646, Culture=neutral, PublicKeyToken=null]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")]
        IContainerValueProperty<ObjectID> _m_prop_Groups;

        public CopyCollection (IComplexProperty parent) : base(parent)
        {
        }

        public override void _Initialize ()
        {
            base._Initialize ();
        }

        /// <summary>
        /// Walks collection.Reference, descending through groups, and sets _IsFrozen to value on
        /// each visited object whose flag differs. Objects already in that state are skipped and
        /// not counted, so the result is the number actually changed. A null collection, as when
        /// the caller's cast to CopyCollection yields null, returns 0.
        /// </summary>
        static private long _SetCopyCollectionFrozen (IRepository repository, CopyCollection collection, bool value)
        {
            if (collection == null)
                return 0;

            var objectCount = 0L;
            
            TraverseContext traverseContext = new TraverseContext(repository);
            traverseContext.TryGet = true;
            traverseContext.Traverse<object, TraverseContext> (
                collection.Reference
                , (TraverseContext context, Object current) => {
                    if (current._IsFrozen == value)
                        return;

                    current._IsFrozen = value;
                    ++objectCount;
                    return;
                }
                , TraverseContext.DescendGroup<TraverseContext>
            );

            return objectCount;
        }

        /// <summary>
        /// A null rootID starts the walk at repository.Root. savemodified is the number of changed
        /// objects that triggers an intermediate save; zero or a negative value falls back to
        /// DefauftMaxModified.
        /// </summary>
        static public void _SetCopyCollectionFrozen (IRepository repository, ObjectID rootID, bool value, Application application = null, int savemodified = 0)
        {
            Log.Info ($"Set CopyCollection frozen: Start...");

            var root = rootID;

            if (rootID.IsNull ())
                root = repository.Root;

            long objectCount = 0;
            long collectionCount = 0;

            long modifiedCount = 0;
            long totalModified = 0;

            var maxModified = savemodified;

            if (maxModified <= 0)
                maxModified = DefauftMaxModified;

            Stopwatch watch = new Stopwatch ();

            TimeSpan delta = new TimeSpan (0,0,1);

            // The first _Tumalwas call falls due one second into the walk; after each call, the
            // next one is scheduled one second past the elapsed time at that moment.
            TimeSpan interrupt = new TimeSpan () + delta;

            try
            {
                TraverseContext traverseContext = new TraverseContext (repository);
                traverseContext.TryGet = true;

                watch.Start ();
                traverseContext.Traverse<object, TraverseContext> (
                    root
                    , (TraverseContext context, Object current) => {
                        ++objectCount;
                        if (current._IsInstanceOf (_ClassID))
                        {
                            ++collectionCount;
                            // modifiedCount is the batch counter that resets on each save, and
                            // totalModified is the running total for the final log. With the
                            // default of 50000, collections changing 30000 and then 25000 objects
                            // bring modifiedCount to 55000, which triggers a save and a reset to
                            // 0, while totalModified stays at 55000.
                            var m = _SetCopyCollectionFrozen (repository, current as CopyCollection, value);

                            modifiedCount += m;
                            totalModified += m;

                            if (maxModified <= modifiedCount)
                            {
                                Log.Info ($"Save after {modifiedCount} of total {totalModified} modified objects");
                                current._Repository.Save ();
                                modifiedCount = 0;
                            }
                        }

                        if (application != null && interrupt <= watch.Elapsed)
                        {
                            application._Tumalwas ();
                            interrupt = watch.Elapsed + delta;
                        }
                    }
                    , TraverseContext.DescendDictObject<TraverseContext>
                );
            }
            finally
            {
                // Runs even when the traversal throws, so the summary is still logged and the
                // changes made so far are saved.
                watch.Stop ();
                Log.Info ($"Set CopyCollection frozen: Objects: {objectCount}  Collections: {collectionCount}  Frozen: {totalModified}  Runtime: {watch.Elapsed}");

                repository.Save();
            }
        }

        static public ComplexField _field_Groups
        {
            get
            {
                return _m_field_Groups;
            }
            set
            {
                _m_field_Groups = value;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design","CA1044:PropertiesShouldNotBeWriteOnly")]
        public virtual IContainerValueProperty<ObjectID> _prop_Groups
        {
            get
            {
                // Created on first access through _CreateProperty with _fieldID_Groups and kept
                // for later reads.
                if (_m_prop_Groups == null)
                    this._CreateProperty<IContainerValueProperty<ObjectID>> (_fieldID_Groups, ref _m_prop_Groups);

                return _m_prop_Groups;
            }
            set
            {
                _m_prop_Groups = value;
            }
        }

        public IContainerValueProperty<ObjectID> Groups
        {
            get
            {
                return _prop_Groups;
            }
            set
            {
                _prop_Groups = value;
            }
        }

        private const int DefauftMaxModified = 50000;
    }
}
