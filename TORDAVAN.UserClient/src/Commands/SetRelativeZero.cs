/*
 * Holds a goniometer command. Its Action picks one of four relative-zero operations, and
 * relativePosition links to a Position object in the repository. On default creation, _Creating
 * makes and links that Position if none is linked yet. Execute runs between StartExecuting and
 * StopExecuting and does one of these: set the current position as relative zero, set the stored
 * CH/GV as relative zero, read the absolute position of the relative zero back into the Position,
 * or add the stored CH/GV to the relative zero. _CompleteOAimport fills the Position from imported
 * STEP and DIRECTION values, so a later AddPosToRelativeZero moves along one axis.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using VELNENEX.Core;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using log4net;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Reports;
using SetRelativeZero_s = TORDAVAN.UserClient.Datatypes.SetRelativeZero;
using Position = TORDAVAN.UserClient.Data.Position;


namespace TORDAVAN.UserClient.Commands
{
  /// <summary>
  /// Command to set, show or shift the relative zero position of the goniometer
  /// </summary>
  public class SetRelativeZero : Command
  {
    public static readonly ObjectID _ClassID = new ObjectID("1887e589-011e-4adb-afee-358511ad2bd5");

    public SetRelativeZero(IComplexProperty parent) : base(parent)
    {
    }

    override public void _Initialize()
    {
      base._Initialize();
    }
    override public void _Creating(ComplexValue._CreateReason reason)
    {
      base._Creating(reason);
      // Only the default create reason goes on to link a Position; every other reason returns
      // right after the base call.
      if (reason != default(ComplexValue._CreateReason))
        return;
      // A Position that is already linked is kept, so repeated creation does not replace it.
      if (relativePosition.IsValid())
        return;
      var pos = _Repository.Create<Position>(Position._ClassID);
      // If the repository returns no Position, the command stays without a linked one.
      if (pos == null)
        return;
      pos.Name = "Relative Position";
      // The new Position gets the same access list as this command.
      pos.ACL = base.ACL;
      this.relativePosition = pos.ObjectID;
      // Called after the link is set, so it runs with relativePosition already pointing at the new
      // Position.
      _Synchronize();

    }
    /// <summary>
    /// When the laboratory is not an ILaborGoniometer, or StartExecuting returns false, only
    /// StopExecuting runs. m_ExecuteState becomes csDone only on the paths that set it. For
    /// example, AddPosToRelativeZero whose Position is not found leaves the state as StartExecuting
    /// left it.
    /// </summary>
    public override VELNENEX.Core.ObjectID Execute(ILaboratory labor)
    {
      ILaborGoniometer labor_goniometer = labor as ILaborGoniometer;
      if (labor_goniometer != null)
      {
        if (StartExecuting(labor_goniometer))
        {
          // Takes the current goniometer position as the relative zero; no Position is read.
          if (Action.Equals(SetRelativeZero_s.SetActualPosAsRelativeZero))
          {
            labor_goniometer._SetActualPosAsRelativeZero();
            m_ExecuteState = CommandState.csDone;
          }
          else
          {
            if (Action.Equals(SetRelativeZero_s.SetGivenPosAsRelativeZero))
            {
              if (this.relativePosition.IsValid())
              {
                Position pos = _Repository.TryGet<Position>(this.relativePosition);
                if (pos != null)
                {
                  // If the ID is valid but TryGet finds nothing, neither the goniometer nor the
                  // execute state is changed.
                  labor_goniometer._SetAsRelativeZero(pos.CH, pos.GV);
                  m_ExecuteState = CommandState.csDone;
                }
              }
              else
              {
                //Nicht definierte Postion als Relative Position = NullPosition!
                labor_goniometer._SetAsRelativeZero(0.0f, 0.0f);
                m_ExecuteState = CommandState.csDone;
              }

            }
          }
          // Writes the goniometer's absolute position of the relative zero into the linked
          // Position so it can be shown.
          if (Action.Equals(SetRelativeZero_s.ShowAbsPosOfRelativeZero))
          {
            // When no Position is linked, one is created and linked before the read.
            if (this.relativePosition.IsNull())
            {
              Position pos = _Repository.Create<Position>(Position._ClassID);
              this.relativePosition = pos.ObjectID;
            }
            if (this.relativePosition.IsValid())
            {
              Position pos = _Repository.TryGet<Position>(this.relativePosition);
              if (pos != null)
              {
                float CH, GV;
                // CH and GV are written only when the goniometer reports success. Otherwise the
                // Position keeps its old values, yet the command is still marked done below.
                if (labor_goniometer._GetAbsPositionOfRelzero(out CH, out GV))
                {
                  pos.CH = CH;
                  pos.GV = GV;
                }
              }
            }
            m_ExecuteState = CommandState.csDone;
          }
          // Adds the stored offsets to the current relative zero. For example, after an import
          // with STEP 10 and DIRECTION -V, it adds CH=0, GV=-10.
          if (Action.Equals(SetRelativeZero_s.AddPosToRelativeZero))
          {
            if (this.relativePosition.IsValid())
            {
              Position pos = _Repository.TryGet<Position>(this.relativePosition);
              if (pos != null)
              {
                labor_goniometer._AddToRelativeZero(pos.CH, pos.GV);
                m_ExecuteState = CommandState.csDone;
              }
            }
          }
        }
      }
      // The result of StopExecuting is the command's return value on every path.
      return StopExecuting(labor);
    }
    protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Must be called after deserialization from OAFile, when all linked objects are available
    /// for calculation of dependant fields
    /// </summary>
    public override void _CompleteOAimport(ImportOAContext context)
    {
      //TemporaryContent= STEP: 10:double/ DIRECTION:-V:String/ AXISMODE:EXAKT:String
      if (Action.Equals(SetRelativeZero_s.AddPosToRelativeZero))
      {
        // Fewer than two temporary values logs a warning and leaves the Position untouched.
        if (context.TempValues.Count < 2) 
        {
          Log.WarnFormat("weniger als zwei temporäre Werte für SetRelativeZero mit AddPosToRelativeZero");
            return;
        }
        string name = "STEP";
        // Step stays 0 when STEP is missing or is neither double nor float, so a DIRECTION then
        // writes 0 to both axes.
        float step = 0.0f;
        if( context.TempValues.ContainsKey(name) && context.TempValues.ContainsKey(name))
        {
          object vobj = context.TempValues[name];
          System.Type ftype = vobj.GetType();

          if (ftype == typeof(Double))
            {
              Double d = (Double)vobj;
              // A double STEP is taken as its magnitude, e.g. -10.0 becomes 10, so the sign comes
              // from DIRECTION.
              step = (float)Math.Abs(d);
            }
          else if (ftype == typeof(float))
            {
              // A float STEP is used as it is, sign included.
              step = (float)vobj;
            }
        }
        // STEP is read before this check, but nothing is written unless the linked Position exists
        // in the repository.
        if (this.relativePosition.IsNull())
        {
          Log.WarnFormat("Relative Position (ID) in SetRelativeZero is empty !!!");
          return;
        }
        Position pos = _Repository.TryGet<Position>(this.relativePosition);
        if (pos == null)
        {
          Log.WarnFormat("Relative Position (ID={0}) in SetRelativeZero not found !!!", relativePosition);
          return;
        }
        name = "DIRECTION";
        if (context.TempValues.ContainsKey(name))
        {
          object vobj = context.TempValues[name];
          System.Type ftype = vobj.GetType();

          // Only a string DIRECTION is used. Any text other than the four cases below leaves CH
          // and GV as they were.
          if (ftype == typeof(String))
          {
            string sV = (string)vobj;
            switch (sV)
            {
              // Each case sets one axis to plus or minus step and clears the other one, e.g. STEP
              // 10 with "+H" gives CH=10, GV=0.
              case "-H":
                {
                  pos.CH = -step;
                  pos.GV = 0.0F;
                  break;
                }
              case "+H":
                {
                  pos.CH = step;
                  pos.GV = 0.0F;
                  break;
                }
              case "-V":
                {
                  pos.CH = 0.0F;
                  pos.GV = -step;
                  break;
                }
              case "+V":
                {
                  pos.CH = 0.0F;
                  pos.GV = step;
                  break;
                }
            }
          }
        }
      }
    }
    public readonly static System.Guid _fieldID_Action = new System.Guid("b27e15aa-cd50-4de1-94fd-d61607a0d534");
    /// <summary>
    /// Created lazily on first access through _CreateProperty with the field ID. The setter
    /// replaces the holder itself, not its value.
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_Action
    {
      get
      {
        if (_m_prop_Action == null)
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Action, ref this._m_prop_Action);
        return this._m_prop_Action;
      }
      set
      {
        _m_prop_Action = value;
      }
    }
    /// <summary>
    /// Reads and writes go through _prop_Action, so the first use creates the property.
    /// </summary>
    public ObjectID Action
    {
      get { return _prop_Action.Value; }
      set { _prop_Action.Value = value; }
    }

    public readonly static System.Guid _fieldID_relativePosition = new System.Guid("c817ae36-1d04-4e19-bc1d-fdb6428213dc");
    public virtual IValueProperty<ObjectID> _prop_relativePosition
    {
      get
      {
        if (_m_prop_relativePosition == null)
          _CreateProperty<IValueProperty<ObjectID>>(_fieldID_relativePosition, ref this._m_prop_relativePosition);
        return this._m_prop_relativePosition;
      }
      set
      {
        _m_prop_relativePosition = value;
      }
    }
    /// <summary>
    /// Holds the ID of the Position used by Execute and _CompleteOAimport; it is null until a
    /// Position is linked.
    /// </summary>
    public ObjectID relativePosition
    {
      get { return _prop_relativePosition.Value; }
      set { _prop_relativePosition.Value = value; }
    }
    public readonly static System.Guid _fieldID_Step = new System.Guid("e55ed59d-78ca-4f4a-bf35-61e5d3700e9e");
    public virtual IValueProperty<System.Single> _prop_Step
    {
      get
      {
        if (_m_prop_Step == null)
          _CreateProperty<IValueProperty<System.Single>>(_fieldID_Step, ref this._m_prop_Step);
        return this._m_prop_Step;
      }
      set
      {
        _m_prop_Step = value;
      }
    }
    public System.Single Step
    {
      get { return _prop_Step.Value; }
      set { _prop_Step.Value = value; }
    }
    private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Action;
    private IValueProperty<VELNENEX.Core.ObjectID> _m_prop_relativePosition;
    private IValueProperty<float> _m_prop_Step;

  }
}
