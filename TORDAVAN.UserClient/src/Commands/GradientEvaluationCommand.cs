/*
 * Evaluates the Gradient commands of the program that owns this command and records how far their
 * cutoff positions spread. Execute resolves the parent list, GetGradients collects the Gradient
 * commands in it and its nested lists through GetCommandsOfType, and GetSortedGradients orders
 * them by At. AnalyseGradients then checks that direction, smooth and cutoff type agree, stores
 * the horizontal and vertical spreads, and sets Passed against the tolerance for
 * GradientDirection. Results and tolerances live in lazily created value properties keyed by the
 * field GUIDs rather than in plain fields. The static GetCommandsOfType overloads can also be used
 * on their own to collect commands of any type from a measurement or a list.
 */
using System;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System.Collections.Generic;
using System.Linq;
using Tools.Common;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace TORDAVAN.UserClient.Commands
{
  public class GradientEvaluationCommand : EvaluationCommand
  {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public const string _ClassIDString = "9ee4af9f-41bd-4b16-ade1-0fd7a5ff4d5d";
    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
    /// <summary>
    /// Each field GUID is passed to _CreateProperty by exactly one of the properties below.
    /// </summary>
    public static readonly System.Guid _fieldID_GradientDirection = new System.Guid("98daa927-4803-4e1f-b322-ec462e3c9d0c");
    public static readonly System.Guid _fieldID_HorizontalRange = new System.Guid("f5f298ff-7c6f-4284-b0e2-1cd2e9cab4ed");
    public static readonly System.Guid _fieldID_VerticalRange = new System.Guid("9660ee2e-90dc-4fb8-b4ae-2d9037754100");
    public static readonly System.Guid _fieldID_HorizontalRangeTolerance = new System.Guid("b6d04016-9424-40cd-9e28-907bd0d57871");
    public static readonly System.Guid _fieldID_VerticalRangeTolerance = new System.Guid("6dcad62f-52b8-474e-97d2-987e83603a6f");


    public GradientEvaluationCommand(IComplexProperty parent) : base(parent) { }


    /// <summary>
    /// Every path ends through StopExecuting, including when Parent does not resolve to a
    /// ListOfCommands; with no gradients, no analysis runs and State is not changed here.
    /// </summary>
    public override ObjectID Execute(ILaboratory labor)
    {
      var programs = _Repository.TryGetObject(Parent) as IComplexProperty;
      ListOfCommands programsList = programs?.ObjectValue as ListOfCommands;

      if (programsList == null)
        return StopExecuting(labor);

      List<Gradient> allCommands = programsList.GetSpecificCommands<Gradient>();

      // GetGradients descends into nested lists, so gradients in sub-programs are included.
      List<Gradient> gradients = GetGradients(programsList);
      if (gradients.Count > 0)
      {
        // OrderBy is stable, so gradients with equal At keep their program order.
        gradients = GetSortedGradients(gradients);
        AnalyseGradients(gradients);
      }

      return StopExecuting(labor);
    }

    private List<Gradient> GetSortedGradients(List<Gradient> gradients)
    {
      List<Gradient> gradientsSorted = new List<Gradient>();

      gradientsSorted = gradients.OrderBy(g => g.At).ToList();

      return gradientsSorted;
    }

    /// <summary>
    /// The Gradient fields are copied into parallel lists that share the sorted index order; only
    /// the cutoff lists feed the stored ranges and Passed.
    /// </summary>
    private void AnalyseGradients(List<Gradient> gradients)
    {
      // This guard also protects AllSame, which reads ids[0].
      if (gradients == null || gradients.Count is 0)
      {
        State = CommandState.csError;
        return;
      }
      try
      {
        State = CommandState.csExecuting;

        List<string> progNames = gradients.Select(g => g.Name).ToList();
        List<bool> isVerts = (from g in gradients
          select g.Vertical).ToList();
        List<float> gradAts = (from g in gradients
          select g.At).ToList();
        List<float> gradFroms = (from g in gradients
          select g.From).ToList();
        List<float> gradTos = (from g in gradients
          select g.To).ToList();
        List<float> gradSteps = (from g in gradients
          select g.Step).ToList();
        List<ObjectID> directs = (from g in gradients
          select g.Direction).ToList();
        // A mismatch in direction, smooth or cutoff type returns without finishing, leaving State
        // at csExecuting and the previous HorizontalRange, VerticalRange and Passed values in
        // place.
        if (!AllSame(directs, out ObjectID directChk))
        {
          Log.Warn($"directions are not all the same");
          return;
        }
        List<ObjectID> smooths = (from g in gradients
          select g.Smooth).ToList();
        if (!AllSame(smooths, out ObjectID smoothChk))
        {
          Log.Warn($"smooths are not all the same");
          return;
        }
        List<ObjectID> cutofftypes = (from g in gradients
          select g.CutoffType).ToList();
        if (!AllSame(cutofftypes, out ObjectID cutofftypeChk))
        {
          Log.Warn($"cutofftypes are not all the same");
          return;
        }
        List<float> cutoffHs = (from g in gradients
          select g.CutoffHposition).ToList();
        List<float> cutoffVs = (from g in gradients
          select g.CutoffVposition).ToList();
        List<float> sharpnesss = (from g in gradients
          select g.Sharpness).ToList();

        // Example: cutoff H positions 10, 12.5 and 11 give rangeH = 12.5 - 10 = 2.5; a single
        // gradient gives 0.
        var rangeH = cutoffHs.Max() - cutoffHs.Min();
        var rangeV = cutoffVs.Max() - cutoffVs.Min();

        HorizontalRange = rangeH;
        VerticalRange = rangeV;
        // The comparison is strict, so a range equal to the tolerance fails; if GradientDirection
        // matches neither branch, Passed keeps its previous value.
        if (GradientDirection == Direction.Horizontal)
        {
          Passed = HorizontalRange < HorizontalRangeTolerance;
        }
        else if (GradientDirection == Direction.Vertical)
        {
          Passed = VerticalRange < VerticalRangeTolerance;
        }

        // Fit.Line needs at least two points, so the fits run only with two or more gradients.
        State = CommandState.csDone;

        // Both fits use At as x, with the horizontal or vertical cutoff position as y.
        if (gradAts.Count > 1)
        {
          (double Intercept, double Slope) fitH = MathNet.Numerics.Fit.Line(gradAts.Select(f=>(double)f).ToArray(), cutoffHs.Select(f => (double)f).ToArray()); // y=  a + bx
          (double Intercept, double Slope) fitV = MathNet.Numerics.Fit.Line(gradAts.Select(f=>(double)f).ToArray(), cutoffVs.Select(f => (double)f).ToArray());
        }
      }
      catch (Exception e)
      {
        // Any exception thrown during the analysis, including one from Fit.Line, is logged and
        // sets State to csError.
        Log.Error(e.Message, e);
        State = CommandState.csError;
      }
    }

    /// <summary>
    /// Counts the entries that equal the first under ObjectID ==. It returns true with sameid set
    /// to the first value only when every entry matches; otherwise sameid stays ObjectID.Null.
    /// Example: {a, a, b} gives cnt 2 &lt; 3, so false. Callers must pass a non-empty list.
    /// </summary>
    private bool AllSame(List<ObjectID> ids, out ObjectID sameid)
    {
      sameid = ObjectID.Null;
      int cnt = 1;
      for (int i = 1; i < ids.Count; i++)
      {
        if (ids[i] == ids[0])
        {
          cnt++;
        }
      }
      if (cnt >= ids.Count)
      {
        sameid = ids[0];
        return true;
      }
      return false;
    }

    /// <summary>
    /// A Program found in the base repository under measurement.Program takes precedence. Otherwise
    /// a MeasureCommand under the same ID in the measurement's own repository is used, and it is
    /// returned only if it is a T. An empty list is returned when neither is found.
    /// </summary>
    public static List<T> GetCommandsOfType<T>(Measurement measurement) where T : Command
    {
      List<T> commands = new List<T>();
      Program program = (measurement._Repository.BaseRepository as IObjectAccess).TryGet<Program>(measurement.Program);
      MeasureCommand singleCommand = (measurement._Repository as IObjectAccess).TryGet<MeasureCommand>(measurement.Program);
      if (program != null)
      {
        Log.Debug($@"Found program in measurement {measurement.ObjectID}");
        commands = GetCommandsOfType<T>(program as ListOfCommands);
      }
      else if (singleCommand != null)
      {
        Log.Debug($@"Found single command in measurement {measurement.ObjectID}");
        if (singleCommand is T type)
        {
          commands.Add(singleCommand as T);
        }
      }
      else
      {
        Log.Warn($@"Did not find program NOR single command in measurement {measurement.ObjectID}");
      }
      return commands;
    }

    /// <summary>
    /// Calls the overload below and discards its parent list.
    /// </summary>
    public static List<T> GetCommandsOfType<T>(ListOfCommands parent, bool toplevelonly = false) where T : Command
    {
      List<Command> parentlist = new List<Command>();
      var ret = GetCommandsOfType<T>(parent, out parentlist, toplevelonly);
      return ret;
    }

    /// <summary>
    /// Walks parent.Commands depth first. A ListOfCommands is always descended into and never added
    /// itself, even if it is a T, and IDs that TryGet cannot resolve are skipped. For each
    /// collected command, parentlist receives the command found under its Parent ID (possibly null)
    /// in the same order, so parentlist[i] belongs to result[i].
    /// </summary>
    public static List<T> GetCommandsOfType<T>(ListOfCommands parent, out List<Command> parentlist, bool toplevelonly = false) where T : Command
    {
      List<T> commands = new List<T>();
      parentlist = new List<Command>();
      if (parent == null)
      {
        return commands;
      }
      foreach (ObjectID id in parent.Commands)
      {
        Command command = parent._Repository.BaseRepository.TryGet<Command>(id);
        if (command != null && command is ListOfCommands)
        {
          List<Command> subparentlist = new List<Command>();
          List<T> subcommands = GetCommandsOfType<T>(command as ListOfCommands, out subparentlist, toplevelonly: false);
          commands.AddRange(subcommands);
          parentlist.AddRange(subparentlist);
        }
        else if (command != null && command is T commandOfType)
        {
          commands.Add(commandOfType);
          Command parentcommand = parent._Repository.BaseRepository.TryGet<Command>(commandOfType.Parent);
          parentlist.Add(parentcommand);
        }
      }
      return commands;
    }

    public static List<Gradient> GetGradients(ListOfCommands parent)
    {
      var ret = GetCommandsOfType<Gradient>(parent);
      return ret;
    }

    #region "Property: GradientDirection"

    /// <summary>
    /// The property is created on first read through _CreateProperty with its field GUID and then
    /// cached. The setter replaces the property object, not its value. The other four properties
    /// follow the same pattern.
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_GradientDirection
    {
      get
      {
        if (this._m_prop_GradientDirection == null)
          _CreateProperty<IValueProperty<ObjectID>>(GradientEvaluationCommand._fieldID_GradientDirection, ref this._m_prop_GradientDirection);
        return this._m_prop_GradientDirection;
      }
      set { this._m_prop_GradientDirection = value; }
    }
    private IValueProperty<ObjectID> _m_prop_GradientDirection;
    /// <remarks>
    /// direction of gradient (vertical or horizontal)
    /// </remarks>
    public ObjectID GradientDirection
    {
      // AnalyseGradients compares this against Direction.Horizontal and Direction.Vertical to
      // choose which range decides Passed.
      get { return this._prop_GradientDirection.Value; }
      set { this._prop_GradientDirection.Value = value; }
    }
    #endregion
    #region "Property: HorizontalRange"

    public virtual IValueProperty<float> _prop_HorizontalRange
    {
      get
      {
        if (this._m_prop_HorizontalRange == null)
          _CreateProperty<IValueProperty<float>>(GradientEvaluationCommand._fieldID_HorizontalRange, ref this._m_prop_HorizontalRange);
        return this._m_prop_HorizontalRange;
      }
      set { this._m_prop_HorizontalRange = value; }
    }
    private IValueProperty<float> _m_prop_HorizontalRange;
    /// <remarks>
    /// range of hposition in px
    /// </remarks>
    public float HorizontalRange
    {
      // AnalyseGradients writes this as the maximum minus the minimum of CutoffHposition.
      get { return this._prop_HorizontalRange.Value; }
      set { this._prop_HorizontalRange.Value = value; }
    }
    #endregion
    #region "Property: VerticalRange"

    public virtual IValueProperty<float> _prop_VerticalRange
    {
      get
      {
        if (this._m_prop_VerticalRange == null)
          _CreateProperty<IValueProperty<float>>(GradientEvaluationCommand._fieldID_VerticalRange, ref this._m_prop_VerticalRange);
        return this._m_prop_VerticalRange;
      }
      set { this._m_prop_VerticalRange = value; }
    }
    private IValueProperty<float> _m_prop_VerticalRange;
    /// <remarks>
    /// range of vposition in px
    /// </remarks>
    public float VerticalRange
    {
      // AnalyseGradients writes this as the maximum minus the minimum of CutoffVposition.
      get { return this._prop_VerticalRange.Value; }
      set { this._prop_VerticalRange.Value = value; }
    }

    #endregion
    #region "Property: HorizontalRangeTolerance"

    public virtual IValueProperty<float> _prop_HorizontalRangeTolerance
    {
      get
      {
        if (this._m_prop_HorizontalRangeTolerance == null)
          _CreateProperty<IValueProperty<float>>(GradientEvaluationCommand._fieldID_HorizontalRangeTolerance, ref this._m_prop_HorizontalRangeTolerance);
        return this._m_prop_HorizontalRangeTolerance;
      }
      set { this._m_prop_HorizontalRangeTolerance = value; }
    }
    private IValueProperty<float> _m_prop_HorizontalRangeTolerance;
    /// <remarks>
    /// Tolerance of range_h in px
    /// </remarks>
    public float HorizontalRangeTolerance
    {
      // Exclusive upper bound for HorizontalRange, applied only when GradientDirection is
      // horizontal.
      get { return this._prop_HorizontalRangeTolerance.Value; }
      set { this._prop_HorizontalRangeTolerance.Value = value; }
    }
    #endregion
    #region "Property: VerticalRangeTolerance"

    public virtual IValueProperty<float> _prop_VerticalRangeTolerance
    {
      get
      {
        if (this._m_prop_VerticalRangeTolerance == null)
          _CreateProperty<IValueProperty<float>>(GradientEvaluationCommand._fieldID_VerticalRangeTolerance, ref this._m_prop_VerticalRangeTolerance);
        return this._m_prop_VerticalRangeTolerance;
      }
      set { this._m_prop_VerticalRangeTolerance = value; }
    }
    private IValueProperty<float> _m_prop_VerticalRangeTolerance;
    /// <remarks>
    /// Tolerance of range_v in px
    /// </remarks>
    public float VerticalRangeTolerance
    {
      // Exclusive upper bound for VerticalRange, applied only when GradientDirection is vertical.
      get { return this._prop_VerticalRangeTolerance.Value; }
      set { this._prop_VerticalRangeTolerance.Value = value; }
    }
    #endregion

  }
}
