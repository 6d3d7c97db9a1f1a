/*
 * A measure command that holds an ordered container of command IDs and passes its work on to them
 * through the repository. That work covers reset, execute, input validation, Excel export, info
 * text, grid reports and pass checks. AllCommands and GetContainedObjects flatten nested lists by
 * recursing into child lists and skipping IDs the repository does not resolve. Reset and
 * ValidateInput share a visited set of object IDs, so each object is handled at most once per call
 * and self-references stop. The Commands property is created on first access, so members read it
 * rather than the backing field.
 */
namespace TORDAVAN.UserClient.Commands
{
    #region Using directives
    using System.Collections.Generic;
    using System;
    using System.Drawing;
    using System.Text;

    using VELNENEX.Core;
    using VELNENEX.Reports;
    using TORDAVAN.UserClient.Data;
    using TORDAVAN.UserClient.Devices;
    using TORDAVAN.UserClient.InputValidation;
    using log4net;
    using System.Reflection;
    using Object = VELNENEX.Core.Object;
    #endregion Using directives

    public class ListOfCommands : MeasureCommand, IExcelDataSheet, VELNENEX.Reports.Grid.IGrid
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Class and field identifiers; _fieldID_Commands is the key _CreateProperty uses to build
        /// the Commands container.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0110-000000000001");
        public static readonly System.Guid _fieldID_Commands = new System.Guid("7e4117e5-4711-f1ed-0110-000000000002");

        /// <summary>
        /// Stays null until _prop_Commands is first read.
        /// </summary>
        private IContainerValueProperty<ObjectID> _m_prop_Commands = null;

        public ListOfCommands(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// When the caller passes no set, a new one is made here, so one top-level call shares it
        /// with every child. The ID is recorded before base.Reset and before the children, so a
        /// list that reaches itself again returns at once instead of recursing.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            if (visited == null)
            {
                visited = new HashSet<ObjectID>();
            }
            if (visited.Contains(ObjectID))
            {
                return;
            }
            visited.Add(ObjectID);
            base.Reset(visited);
            foreach (var item in Commands)
            {
                // IDs that do not resolve to a Command are skipped.
                Command command = _Repository.TryGet<Command>(item);
                if (command != null)
                {
                    command.Reset(visited);
                }
            }
        }

        /// <summary>
        /// Executes the commands of this list of commands.
        /// </summary>
        /// <returns>The result of stopping the execution.</returns>
        public override ObjectID Execute(ILaboratory labor)
        {
            // ExecListOfCommands runs only when StartExecuting returns true, and m_ExecuteState
            // keeps its old value otherwise. StopExecuting is called in both cases and its result
            // is returned.
            if (StartExecuting(labor))
            {
                m_ExecuteState = ExecListOfCommands(labor, Commands);
            }
            return StopExecuting(labor);
        }

        #region implement IMeasureCommand

        /// <summary>
        /// _SubCommands
        /// </summary>
        public override IPropertyBase[] _SubCommands => new[] {
            _prop_Commands,
        };
        #endregion implement IMeasureCommand

        #region IExcelDataSheet Members

        /// <summary>
        /// Only children that implement IExcelDataSheet export, and nested lists do, so export
        /// reaches deeper levels. Their return values are ignored, and this method returns true.
        /// </summary>
        public bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
        {
            foreach (ObjectID item in Commands)
            {
                Command command = _Repository.TryGet<Command>(item);
                IExcelDataSheet dataSheet = command as IExcelDataSheet;
                if (dataSheet != null)
                {
                    dataSheet.ExportExcelData(context, dedicatedObjectID);
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Walks the flattened leaves from AllCommands. It returns null, not an empty string, when
        /// nothing was appended, for example for an empty list.
        /// </summary>
        public override String GetInfo(RectangleF worldRect)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Command item in this.AllCommands())
            {
                IObjectInfo objectInfo = item as IObjectInfo;
                if (objectInfo != null)
                {
                    stringBuilder.Append(objectInfo.GetInfo(worldRect));
                }
            }
            return (0 < stringBuilder.Length) ? stringBuilder.ToString() : null;
        }

        /// <summary>
        /// Registers the target on every non-null element, on the Passed property of each
        /// EvaluationCommand child, and on the container itself. The loop does not stop at a
        /// failure, so every dependency is registered. The result is true unless some
        /// EvaluationCommand child has not passed, which includes empty lists.
        /// </summary>
        public bool _func_CommandsPassed(IDependenceTarget target)
        {
            bool isPassed = true;
            foreach (var item in Commands.Properties)
            {
                if (item != null)
                {
                    item.AddTarget(target);
                    EvaluationCommand command = ((IComplexProperty)_Repository.TryGetObject(item.Value))?.ObjectValue as EvaluationCommand;
                    if (command != null)
                    {
                        if (!command.Passed) isPassed = false;
                        command._prop_Passed.AddTarget(target);
                    }
                }
            }
            _prop_Commands.AddTarget(target);
            return isPassed;
        }

        /// <summary>
        /// Yields lazily, depth first, replacing each child list by its leaves: [A, L[B, C], D]
        /// yields A, B, C, D.
        /// </summary>
        public IEnumerable<Command> AllCommands()
        {
            foreach (var item in Commands)
            {
                // The list test decides whether a child is expanded rather than yielded whole.
                ListOfCommands listOfCommands = _Repository.TryGet<ListOfCommands>(item);
                if (listOfCommands != null)
                {
                    foreach (Command command in listOfCommands.AllCommands())
                    {
                        yield return command;
                    }
                }
                else
                {
                    Command command = _Repository.TryGet<Command>(item);
                    if (command != null)
                    {
                        yield return command;
                    }
                }
            }
        }

        #region IHierarchy Members
        public override IContainerValueProperty<ObjectID> GetContainer()
        {
            return this.Commands;
        }

        /// <summary>
        /// The same flattening as AllCommands, but eager and through the given repository.
        /// searchRecursively is only passed down to child lists.
        /// </summary>
        public sealed override IEnumerable<Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively)
        {
            List<Object> objects = new List<Object>();
            foreach (var item in Commands)
            {
                ListOfCommands listOfCommands = repository.TryGet<ListOfCommands>(item);
                if (listOfCommands != null)
                {
                    objects.AddRange(listOfCommands.GetContainedObjects(repository, searchRecursively));
                }
                else
                {
                    Command command = repository.TryGet<Command>(item);
                    if (command != null)
                    {
                        objects.Add(command);
                    }
                }
            }

            return objects;
        }

        #endregion IHierarchy Members

        #region IGrid implementation
        public VELNENEX.Reports.Grid.Content FillGrid()
        {
            // PositionTable lays the commands out by position. Its ColumnCount and RowCount size
            // the content before it is filled.
            PositionTable positionTable = new PositionTable(_Repository, Commands, 0.01f);
            VELNENEX.Reports.Grid.Content content = new VELNENEX.Reports.Grid.Content(positionTable.ColumnCount, positionTable.RowCount);
            int columnIndex = 0;
            foreach (PositionTable.Column c in positionTable.Columns)
            {
                // Headers use two decimals, so a position of 1.5 becomes "1.50".
                content.Columns[columnIndex] = new VELNENEX.Reports.Grid.Column(c.Position.ToString("0.00"));
                ++columnIndex;
            }
            // columnIndex is reused from here on as the row index.
            columnIndex = 0;
            foreach (PositionTable.Row r in positionTable.Rows)
            {
                VELNENEX.Reports.Grid.Row row = new VELNENEX.Reports.Grid.Row(r.Position.ToString("0.00"), positionTable.ColumnCount);
                for (int i = 0; i < r.ColumnsList.Length; i++)
                {
                    ObjectID item = r.ColumnsList[i];
                    // Cells for invalid IDs are left unset, so gaps in the table stay empty.
                    if (item.IsValid())
                    {
                        row.Cells[i] = new VELNENEX.Reports.Grid.Cell(item);
                    }
                }
                content.Rows[columnIndex] = row;
                ++columnIndex;
            }
            return content;
        }
        #endregion IGrid implementation


        /// <summary>
        /// Unlike Reset, this needs a non-null visited set from the caller. Each child is validated
        /// first. If the child's Parent is not this list, UnsupportedHierarchyException is thrown,
        /// so a command listed here but owned elsewhere is rejected.
        /// </summary>
        public sealed override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
        {
            if (visited.Contains(ObjectID))
            {
                return;
            }
            visited.Add(ObjectID);
            foreach (var item in Commands)
            {
                var command = _Repository.TryGet<Command>(item);
                if (command != null)
                {
                    command.ValidateInput(laboratory, visited);
                    if (command.Parent != ObjectID)
                    {
                        throw new UnsupportedHierarchyException(command);
                    }
                }
            }
        }

        /// <summary>
        /// Lookups go through _Repository.BaseRepository, unlike the other members. Only direct
        /// children are checked, not the contents of nested lists, and their order is kept.
        /// </summary>
        public List<T> GetSpecificCommands<T>() where T : Command
        {
            List<T> specificCommands = new List<T>();
            foreach (var item in Commands)
            {
                var command = _Repository.BaseRepository.TryGet<Command>(item);
                if (command != null && command is T)
                {
                    specificCommands.Add(command as T);
                }
            }
            return specificCommands;
        }

        #region IContainerPropertyAccess Members
        /// <summary>
        /// On first read the container is created under _fieldID_Commands and cached, and the
        /// setter replaces it.
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> _prop_Commands { get { if (_m_prop_Commands == null) _CreateProperty(_fieldID_Commands, ref _m_prop_Commands); return _m_prop_Commands; } set { _m_prop_Commands = value; } }
        #endregion

        #region _Access Properties

        /// <summary>
        /// _Commands
        /// </summary>
        public IContainerValueProperty<ObjectID> Commands { get { return _prop_Commands; } set { _prop_Commands = value; } }
        #endregion
    }
}
