namespace TORDAVAN.UserClient.Commands
{
    using System.Collections.Generic;

    using VELNENEX.Core;

    /// <summary>
    /// Command whose results are judged: Passed tells whether the last results met the command's
    /// limits or tolerances.
    /// </summary>
    public class EvaluationCommand : Command
    {
        public new const string _ClassIDString = "7e4117e5-4711-c1a5-0102-000000000001";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly System.Guid _fieldID_Passed = new System.Guid("7e4117e5-4711-f1ed-0102-000000000001");

        private IValueProperty<bool> _m_prop_Passed;

        public EvaluationCommand(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// A reset command has no judged results.
        /// </summary>
        public override void Reset(HashSet<ObjectID> visited = null)
        {
            base.Reset(visited);
            Passed = false;
        }

        public virtual IValueProperty<bool> _prop_Passed
        {
            get
            {
                if (_m_prop_Passed == null)
                    _CreateProperty(_fieldID_Passed, ref _m_prop_Passed);
                return _m_prop_Passed;
            }
            set { _m_prop_Passed = value; }
        }

        public bool Passed
        {
            get { return _prop_Passed.Value; }
            set { _prop_Passed.Value = value; }
        }
    }
}
