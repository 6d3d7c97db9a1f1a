/*
 * A measurement subtype that points its measure commands at a new scope and stores the ObjectID of
 * a source measurement. _SetScope resolves the scope's target unit once, then writes that unit and
 * the target distance onto each command from the base list for _Repository. SourceMeasurement
 * reads and writes through a property object that is created on first use.
 */
using VELNENEX.Core;
using System;
using System.Linq;
using TORDAVAN.UserClient.Datatypes;
using System.Reflection;


namespace TORDAVAN.UserClient.Commands
{
    public class VirtualMeasurement : Measurement
    {
        public const string _ClassIDString = "a0219919-5786-4045-8459-c94353aaa246";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Parsed from _ClassIDString, so the two always denote the same class identifier.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        internal void _SetScope(TORDAVAN.General.Scope newscope)
        {
            // The unit is resolved once and shared by every command, not looked up per command.
            var newUnit = UnitType.getUnit(newscope.TargetUnit);
            var newDist = newscope.TargetDistance;
            var commands = base.GetMeasureCommandList(_Repository);
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands.Count > i)
                {
                    commands.ElementAt(i).ResultUnit = newUnit;
                    commands.ElementAt(i).Distance = newDist;
                }
            }
        }

        public string TestMethod() { return "test success"; }
    
        #region EXpert Properties
        private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SourceMeasurement;
        #endregion

        public VirtualMeasurement(IComplexProperty parent) : base(parent) { }

        #region Fields Data
        public static readonly System.Guid _fieldID_SourceMeasurement = new System.Guid("38f2cf86-af5b-4b47-8301-9a04a19adf3a");
        #endregion

        #region Expert Properties
        
        /// <summary>Getter for the Value port of the command referenced by the SourceMeasurement property</summary>
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_SourceMeasurement 
        { 
            // Lazy creation: the first get asks the base to build the property for
            // _fieldID_SourceMeasurement and fill the backing field through ref; setting null
            // makes the next get build it again.
            get { if (_m_prop_SourceMeasurement == null) { base._CreateProperty(_fieldID_SourceMeasurement, ref _m_prop_SourceMeasurement); }; return _m_prop_SourceMeasurement; }
            set { _m_prop_SourceMeasurement = value; }
        }

        /// <summary>The command represented by this virtual measurement</summary>
        public VELNENEX.Core.ObjectID SourceMeasurement
        {
            // Goes through _prop_SourceMeasurement, so reading or writing here also creates the
            // property on first use.
            get { return _prop_SourceMeasurement.Value; }
            set { _prop_SourceMeasurement.Value = value; }
        }
        #endregion

    }
}
