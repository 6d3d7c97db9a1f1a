/*
 * Holds the outcome of combining measurements as a persistent object: a list of command IDs,
 * measurement metadata, a combination-metadata reference ID and a grade factor, each stored in a
 * property created lazily from its own field ID. GetCommands resolves the stored IDs against a
 * repository and skips IDs it cannot find. Multiply and the container methods rely on that lookup.
 * Multiply creates a fresh result in the combination's target repository, copies the metadata into
 * it and appends a scaled copy of each resolvable command; Negate is Multiply with -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using VELNENEX.Reports;

namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    public class CombinerResult : VELNENEX.Core.Object, IListOfObjects
    {
        /// <summary>
        /// Class identity string; _ClassID parses it, and Multiply passes that ID when it creates
        /// new results in the repository.
        /// </summary>
        public const string _ClassIDString = "7d6c3453-5161-4d66-aa5c-a5a52937028e";

        public CombinerResult(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Field ID under which the Commands property is created; every property in this class is
        /// keyed by its own constant ID like this one.
        /// </summary>
        public static readonly Guid _fieldID_Commands = new Guid("9b4b27eb-bd0c-4b50-950e-b0378fb604fa");

        #region Private fields (Backing store)

        private IContainerValueProperty<ObjectID> _m_prop_Commands;

        public virtual IContainerValueProperty<ObjectID> _prop_Commands
        {
            get
            {
                // Created on first access through _CreateProperty and then cached, so the backing
                // field stays null until something reads it; the setter replaces the property
                // object itself, not its contents.
                if (_m_prop_Commands == null)
                {
                    _CreateProperty(_fieldID_Commands, ref _m_prop_Commands);
                }
                return _m_prop_Commands;
            }
            set { _m_prop_Commands = value; }
        }

        /// <summary>
        /// Access property [public] "Commands".
        /// </summary>
        public IContainerValueProperty<ObjectID> Commands
        {
            // Unlike the other public accessors, this hands out the container property itself, not
            // a value, so callers enumerate and append IDs on it directly, as Multiply does.
            get { return _prop_Commands; }
            set { _prop_Commands = value; }
        }

        public static readonly Guid _fieldID_Metadata = new Guid("39112ebb-a8e9-422f-a3ba-6435d3dffe8e");

        private IValueProperty<MeasurementMetadata> _m_prop_Metadata;

        public virtual IValueProperty<MeasurementMetadata> _prop_Metadata
        {
            get
            {
                if (_m_prop_Metadata == null)
                {
                    _CreateProperty(_fieldID_Metadata, ref _m_prop_Metadata);
                }
                return _m_prop_Metadata;
            }
            set { _m_prop_Metadata = value; }
        }

        /// <summary>
        /// Access property [public] "Metadata".
        /// </summary>
        public MeasurementMetadata Metadata
        {
            get { return _prop_Metadata.Value; }
            set { _prop_Metadata.Value = value; }
        }

        public static readonly Guid _fieldID_CombinationMetadata = new Guid("96736a18-670b-40f0-98be-1fe26a22249c");

        private IValueProperty<ObjectID> _m_prop_CombinationMetadata;

        public virtual IValueProperty<ObjectID> _prop_CombinationMetadata
        {
            get
            {
                if (_m_prop_CombinationMetadata == null)
                {
                    _CreateProperty(_fieldID_CombinationMetadata, ref _m_prop_CombinationMetadata);
                }
                return _m_prop_CombinationMetadata;
            }
            set { _m_prop_CombinationMetadata = value; }
        }

        /// <summary>
        /// Access property [public] "CombinationMetadata".
        /// </summary>
        public ObjectID CombinationMetadata
        {
            // Holds only an ObjectID; the referenced object has to be looked up in a repository.
            get { return _prop_CombinationMetadata.Value; }
            set { _prop_CombinationMetadata.Value = value; }
        }

        public static readonly Guid _fieldID_GradeFactor = new Guid("8c19e6c2-579e-4806-88da-f0a0981a1ee3");

        private IValueProperty<float> _m_prop_GradeFactor;

        public virtual IValueProperty<float> _prop_GradeFactor
        {
            get
            {
                if (_m_prop_GradeFactor == null)
                {
                    _CreateProperty(_fieldID_GradeFactor, ref _m_prop_GradeFactor);
                }
                return _m_prop_GradeFactor;
            }
            set { _m_prop_GradeFactor = value; }
        }

        /// <summary>
        /// Access property [public] "GradeFactor".
        /// </summary>
        public float GradeFactor
        {
            get { return _prop_GradeFactor.Value; }
            set { _prop_GradeFactor.Value = value; }
        }

        #endregion

        #region Public fields

        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        #endregion

        /// <summary>
        /// Gets all MeasureCommands of this result that are found in the given repository
        /// </summary>
        public IEnumerable<MeasureCommand> GetCommands(IObjectAccess repository)
        {
            // Lazy iterator: the repository is queried only while the caller enumerates, and IDs
            // for which TryGet returns null are skipped, so fewer commands can come back than IDs
            // are stored.
            foreach (ObjectID id in Commands)
            {
                var command = repository.TryGet<MeasureCommand>(id);
                if (command != null)
                {
                    yield return command;
                }
            }
        }

        internal CombinerResult Negate(CombinationContext context)
        {
            // Delegates to Multiply with factor -1, so the negated result is a new object in the
            // target repository.
            return Multiply(-1, context); 
        }

        internal CombinerResult Multiply(float factor, CombinationContext context)
        {
            // The new result is created in the target repository, and this result's commands are
            // looked up there as well, so any command absent from that repository is left out of
            // the copy.
            CombinerResult result = context.Input.TargetRepository.Create<CombinerResult>(_ClassID);

            result.Metadata.CopyFrom(Metadata);

            foreach (MeasureCommand command in GetCommands(context.Input.TargetRepository))
            {
                // Each command builds its own scaled copy through its class's Multiply override,
                // and its class and ID are appended, so the new list keeps the order of Commands.
                MeasureCommand newCommand = command.Multiply(factor, context);
                result.Commands.Append(newCommand.Class, newCommand.ObjectID);
            }

            return result;
        }

        /// <summary>
        /// Fixed answers for IListOfObjects: this result contains objects, and its direct children
        /// are reported as not containing any.
        /// </summary>
        public bool IsContainerOfObjects
        {
            get { return true; }
        }

        public bool ChildIsContainerOfObjects
        {
            get { return false; }
        }

        public System.Collections.Generic.IEnumerable<VELNENEX.Core.Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively)
        {
            // Builds a new list eagerly on every call, unlike the lazy GetCommands.
            var list = new List<VELNENEX.Core.Object>();
            foreach (ObjectID id in Commands)
            {
                var command = repository.TryGet<MeasureCommand>(id);

                if (command == null)
                {
                    continue;
                }

                // With recursion on, a container command is replaced by its contents rather than
                // added itself; those contents are kept only when the returned sequence is a
                // Command array, otherwise that command adds nothing.
                if (searchRecursively && command.IsContainerOfObjects)
                {
                    var containedCommands = command.GetContainedObjects(repository, true) as TORDAVAN.UserClient.Commands.Command[];

                    if (containedCommands != null)
                    {
                        list.AddRange(containedCommands);
                    }
                }
                else
                {
                    // Reached for non-recursive calls or for commands that are not containers; the
                    // command itself is added.
                    list.Add(command);
                }
            }

            return list;
        }

        public System.Collections.Generic.IEnumerable<VELNENEX.Core.Object> GetReportObjects(IObjectAccess repository, bool searchRecursively)
        {
            var list = new List<VELNENEX.Core.Object>();

            // Report objects are exactly the contained objects, copied into a fresh list.
            list.AddRange(GetContainedObjects(repository, searchRecursively));

            return list;
        }
    }
}
