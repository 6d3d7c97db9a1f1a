/*
 * A command that holds scan range values and a container of command IDs. Execute wraps its work in
 * StartExecuting and StopExecuting and returns whatever StopExecuting gives. Each property is kept
 * in a backing field that stays null until first use. On first access the getter creates it
 * through _CreateProperty, keyed by that property's static field GUID.
 */
using System;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// Command carrying scan range settings and a list of child command IDs.
	/// </summary>
	public class ScanClient : Command
	{
		/// <summary>
		/// _ClassID below is parsed from this string, so changing the string changes the class ID
		/// as well.
		/// </summary>
		public const string _ClassIDString = "d25a20b9-463e-4d17-b064-31d3aa99d57f";
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);

		public ScanClient(VELNENEX.Core.IComplexProperty parent) : base(parent)
		{
		}

        /// <summary>
        /// The returned ID comes from StopExecuting in every path, including when StartExecuting
        /// refuses to start.
        /// </summary>
        public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
        {
            // This trace goes to standard output; the class declares no log4net logger.
            Console.WriteLine("DEBUG:  (ScanClient.Execute)");

            // If StartExecuting returns false, the loop is skipped but StopExecuting below still
            // runs.
            if (this.StartExecuting(labor))
            {
                // Child commands are only looked up in the repository; none is executed here, and
                // From, To, At, Step and Direction are not read by this method.
                foreach (VELNENEX.Core.ObjectID prop in this.Commands)
                {
                    // TryGet lets an ID with no matching command pass without an exception.
                    Command child = this._Repository.TryGet<Command>(prop);
                }
            }
            return this.StopExecuting(labor);
        }

        #region properties
        //From
        public static readonly System.Guid _fieldID_From = new System.Guid("0f67ccd8-45b9-45bf-bed6-6c543d874d22");

		/// <summary>
		/// The property is created on the first get, when the backing field is null. Assigning null
		/// makes the next get create a fresh one through _CreateProperty.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_From
		{ get { if(_m_prop_From == null) { _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_From, ref _m_prop_From); } return _m_prop_From; } set { _m_prop_From = value; } }

		/// <summary>
		/// Both getting and setting go through _prop_From, so either one triggers creation of the
		/// property.
		/// </summary>
		public float From
		{ get { return _prop_From.Value; } set { _prop_From.Value = value; } }

		/// <summary>
		/// Stays null until _prop_From is first read.
		/// </summary>
		VELNENEX.Core.IValueProperty<float> _m_prop_From;
		#endregion

        #region properties
        //To
        public static readonly System.Guid _fieldID_To = new System.Guid("c4def0dc-8446-416e-9050-3b7a185181e7");

		/// <summary>
		/// Same lazy creation as _prop_From, keyed by _fieldID_To.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_To
		{ get { if(_m_prop_To == null) { _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_To, ref _m_prop_To); } return _m_prop_To; } set { _m_prop_To = value; } }

		public float To
		{ get { return _prop_To.Value; } set { _prop_To.Value = value; } }

		VELNENEX.Core.IValueProperty<float> _m_prop_To;
		#endregion

        #region properties
        //At
        public static readonly System.Guid _fieldID_At = new System.Guid("e0b2bc83-44f4-4ec7-acd7-6e7a88bfe6d7");

		/// <summary>
		/// Same lazy creation as _prop_From, keyed by _fieldID_At.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_At
		{ get { if(_m_prop_At == null) { _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_At, ref _m_prop_At); } return _m_prop_At; } set { _m_prop_At = value; } }

		public float At
		{ get { return _prop_At.Value; } set { _prop_At.Value = value; } }

		VELNENEX.Core.IValueProperty<float> _m_prop_At;
		#endregion

        #region properties
        //Step
        public static readonly System.Guid _fieldID_Step = new System.Guid("5f08963a-2820-4c0e-a002-3d04478e4c31");

		/// <summary>
		/// Same lazy creation as _prop_From, keyed by _fieldID_Step.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<float> _prop_Step
		{ get { if(_m_prop_Step == null) { _CreateProperty<VELNENEX.Core.IValueProperty<float>>(_fieldID_Step, ref _m_prop_Step); } return _m_prop_Step; } set { _m_prop_Step = value; } }

		public float Step
		{ get { return _prop_Step.Value; } set { _prop_Step.Value = value; } }

		VELNENEX.Core.IValueProperty<float> _m_prop_Step;
		#endregion

        #region properties
        //Direction
        public static readonly System.Guid _fieldID_Direction = new System.Guid("dcf39014-2291-4e14-85ad-4d252d9d864c");

		/// <summary>
		/// Unlike the float settings, Direction holds an ObjectID.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Direction
		{ get { if(_m_prop_Direction == null) { _CreateProperty<VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Direction, ref _m_prop_Direction); } return _m_prop_Direction; } set { _m_prop_Direction = value; } }

		public VELNENEX.Core.ObjectID Direction
		{ get { return _prop_Direction.Value; } set { _prop_Direction.Value = value; } }

		VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Direction;
		#endregion

        #region properties
        //Commands
        public static readonly System.Guid _fieldID_Commands = new System.Guid("e8375e05-130b-42c5-912b-dde79a1aba66");

		/// <summary>
		/// Created lazily on first access; assigning the setter replaces the backing property.
		/// </summary>
		public virtual VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _prop_Commands
		{ get { if(_m_prop_Commands == null) { _CreateProperty<VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID>>(_fieldID_Commands, ref _m_prop_Commands); } return _m_prop_Commands; } set { _m_prop_Commands = value; } }

		/// <summary>
		/// Unlike the other properties, this returns the container property itself rather than a
		/// Value. Callers therefore work on the same container that Execute enumerates.
		/// </summary>
		public VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> Commands
		{ get { return _prop_Commands; } set { _prop_Commands = value; } }

		/// <summary>
		/// Stays null until _prop_Commands is first read or assigned.
		/// </summary>
		VELNENEX.Core.IContainerValueProperty<VELNENEX.Core.ObjectID> _m_prop_Commands;
		#endregion
	}
}
