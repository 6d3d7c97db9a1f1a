/*
 * Defines the base class for measuring commands: it stores measured extremes, reaim extremes,
 * limits, units and distances as lazily created repository properties, and checks those values
 * against limits. Execution starts with StartExecuting, which clears the reaim value and position
 * fields, waits for the measuring device when it asks for a wait, and forgets any saved range.
 * _SetLocalRange may then switch the device to a range for this command, and StopExecuting
 * restores the earlier range or resets the device before the base stop runs. _func_FPassed and
 * _func_FPassedExtended read values through a dependence target and both delegate to _m_FPassed,
 * whose outcome also depends on DoReaim and ReaimDone. The Scope getter derives geometry and
 * distance from the owning program, and the import hooks rewrite units and limit expressions taken
 * from other formats.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;
using VELNENEX.Core;
using VELNENEX.Forms;
using VELNENEX.Core.Expression;

namespace TORDAVAN.UserClient.Commands {

  /// <summary>This is the base-class of all commands which represent a measuring action, and thus provides the common properties like result- and device-units. On MeasureCommand level, the minimum measured <see cref="MeasureCommand.minValue"/> and related results <see cref="MeasureCommand.minResult"/> and absolute positions <see cref="MeasureCommand.minHPosition"/> <see cref="MeasureCommand.minVPosition"/> are published. The <see cref="FixedMeasureCommand"/> and the <see cref="MetaMeasurementCommand"/> add maximum values and positions.
  /// <br/>This base-class implements the algorithms for measured result analysis against upper and lower limit and base-class for <see cref="_MeasureCommand_VELNENEX_Inhibited"/>, <see cref="FixedMeasureCommand"/> and <see cref="MetaMeasurementCommand"/>.
  /// </summary>
  public class MeasureCommand : EvaluationCommand {
    /// <summary>
    /// Logger for this class; ShowMember and ShowInfo use it to report failed group-member lookups
    /// from the MC, MRmax and MRmin functions.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Identifier text of this command class; _ClassID below is parsed from the same constant, so
    /// the two always agree.
    /// </summary>
    public const string _ClassIDString = "7a77e154-4cce-4e00-9239-fe496450f579";
    public static readonly ObjectID _ClassID = new(MeasureCommand._ClassIDString);

    /// <summary>
    /// Range that was active on the laboratory before _SetLocalRange switched to a range for this
    /// command. ObjectID.Null means no switch happened, and _ResetLocalRange then resets the device
    /// instead of restoring a range. StartExecuting clears it at every run.
    /// </summary>
    ObjectID m_SaveRange;
    /// <summary>
    /// Last scope built by the Scope getter. The getter overwrites it on every read, and the
    /// constructor and ResetResultUnit set it to null.
    /// </summary>
    internal TORDAVAN.General.Scope m_Scope;

    /// <summary>
    /// Backing objects for the repository properties below. Each one stays null until its _prop_
    /// accessor first creates it with _CreateProperty under the matching _fieldID_ GUID.
    /// </summary>
    private IValueProperty<ObjectID> _m_prop_DeviceUnit;
    private IValueProperty<float> _m_prop_DeviceDistance;
    private IValueProperty<float> _m_prop_minDeviceValue;
    private IValueProperty<float> _m_prop_maxDeviceValue;
    private IValueProperty<ObjectID> _m_prop_PositionUnit;
    private IValueProperty<ObjectID> _m_prop_ResultUnit;
    private IValueProperty<float> _m_prop_Distance;
    private IValueProperty<float> _m_prop_Factor;
    private IValueProperty<float> _m_prop_minValue;
    private IValueProperty<float> _m_prop_minResult;
    private IValueProperty<float> _m_prop_minHPosition;
    private IValueProperty<float> _m_prop_minVPosition;
    private IValueProperty<bool> _m_prop_miniTest;
    private IValueProperty<float> _m_prop_lowerLimitAdjust;
    private IValueProperty<float> _m_prop_lowerLimit;
    private IValueProperty<ExpressionValue<float>> _m_prop_lowerLimitSpec;
    private IValueProperty<float> _m_prop_maxValue;
    private IValueProperty<float> _m_prop_maxResult;
    private IValueProperty<float> _m_prop_maxHPosition;
    private IValueProperty<float> _m_prop_maxVPosition;
    private IValueProperty<bool> _m_prop_maxiTest;
    private IValueProperty<float> _m_prop_upperLimitAdjust;
    private IValueProperty<float> _m_prop_upperLimit;
    private IValueProperty<ExpressionValue<float>> _m_prop_upperLimitSpec;
    private IValueProperty<bool> _m_prop_ToggleReaim;
    private IValueProperty<bool> _m_prop_DoReaim;
    private IValueProperty<bool> _m_prop_ReaimDone;
    private IValueProperty<float> _m_prop_ReaimMinValue;
    private IValueProperty<float> _m_prop_ReaimMinResult;
    private IValueProperty<float> _m_prop_ReaimMinH;
    private IValueProperty<float> _m_prop_ReaimMinV;
    private IValueProperty<float> _m_prop_ReaimMaxValue;
    private IValueProperty<float> _m_prop_ReaimMaxResult;
    private IValueProperty<float> _m_prop_ReaimMaxH;
    private IValueProperty<float> _m_prop_ReaimMaxV;
    private IValueProperty<float> _m_prop_ReaimMinGradedResult;
    private IValueProperty<float> _m_prop_ReaimMaxGradedResult;
    private IValueProperty<bool> _m_prop_RowMinOnly;
    private IValueProperty<bool> _m_prop_RowMaxOnly;
    private IValueProperty<bool> _m_prop_RowMinAndLow;
    private IValueProperty<bool> _m_prop_RowMaxAndUpp;
    private IValueProperty<float> _m_prop_GradeFactor;
    private IValueProperty<float> _m_prop_minGradedResult;
    private IValueProperty<float> _m_prop_maxGradedResult;
    private IValueProperty<float> _m_prop_InterimFactor;
    private IValueProperty<ObjectID> _m_prop_PassedExtended;

    /// <summary>
    /// Builds a new Scope on every read and stores it in m_Scope. The program is the nearest
    /// Program ancestor or, failing that, the Program referenced by the nearest Measurement
    /// ancestor. The distance is that program's ResultDistance when a program is found, otherwise
    /// this command's own Distance.
    /// </summary>
    public virtual Scope Scope { 
      get {
          Program program = _FindParent<Program>();
          if (program == null) {
              Measurement meas = _FindParent<Measurement>();
              if (meas != null) {
                  // The Measurement holds only the program's ID, so the program is resolved
                  // through the repository. If this still yields null, the fallback below uses the
                  // command's own Distance and leaves the geometry Undefined.
                  program = ((IObjectAccess)_Repository).TryGet<Program>(meas.Program);
              }
          }
          Scope.GeometryType geometry = Scope.GeometryType.Undefined;
          if (program != null) {
              // Only a program reporting results in Lx supplies a geometry; for any other program
              // unit, for example Cd, the geometry stays Undefined.
              if (program.ResultUnit.Equals(UnitType.Lx))
                  geometry = Datatypes.Geometry.GetGeometry(program.ResultGeometry);
          }
          // The result unit always comes from this command's own ResultUnit ID, even when a
          // program supplies the distance and the geometry.
          TORDAVAN.General.Result.ResultUnit m_ResultUnit = TORDAVAN.UserClient.Datatypes.UnitType.getUnit(ResultUnit);
          if (program != null)
              m_Scope = new Scope(m_ResultUnit, program.ResultDistance, geometry);
          else
              m_Scope = new Scope(m_ResultUnit, Distance, geometry);
          return m_Scope;
      }
     }
    
    /// <summary>
    /// Starts without a cached scope; the Scope getter fills m_Scope on its first read.
    /// </summary>
    public MeasureCommand(IComplexProperty parent) : base(parent) {
      m_Scope = null;
    }

    /// <summary>
    /// Reaim switch as seen by callers. At this level it is exactly DoReaim, and because the
    /// property is not virtual, subclasses cannot redefine it.
    /// </summary>
    public bool EffectiveReaim { get { return DoReaim; } }

    /// <summary>
    /// Runs the base reset with the same visited set first. It then zeroes minValue, maxValue and
    /// the four min and max positions, marks reaim as not done and drops the result unit.
    /// </summary>
    public override void Reset(HashSet<ObjectID>? visited = null) {
      base.Reset(visited);
      minValue = 0f;
      minHPosition = 0f;
      minVPosition = 0f;
      maxValue = 0f;
      maxHPosition = 0f;
      maxVPosition = 0f;
      // With ReaimDone false, _m_FPassed ignores any reaim results left from earlier until a new
      // reaim is marked done.
      ReaimDone = false;
      // Virtual call, so a subclass's override decides how the unit is cleared.
      ResetResultUnit();
    }

    /// <summary>
    /// Drops the cached scope together with the unit. ResultUnit becomes ObjectID.Null until
    /// SetResultUnit or one of the import hooks sets it again.
    /// </summary>
    protected virtual void ResetResultUnit() {
      m_Scope = null;
      ResultUnit = ObjectID.Null;
    }
    /// <summary>
    /// Takes the unit and distance from the scope's target when a scope is given. A null scope
    /// falls back to the raw device values: for example, DeviceUnit Cd and DeviceDistance 25 become
    /// ResultUnit Cd and Distance 25.
    /// </summary>
    protected virtual void SetResultUnit(Scope scope) {
        if (scope != null)
        {
            ResultUnit = UnitType.getUnit(scope.TargetUnit);
            Distance = scope.TargetDistance;
        }
        else
        {
            Distance = DeviceDistance;
            ResultUnit = DeviceUnit;
        }
    }

        /// <summary>
        /// Returns false when the base refuses to start or when the laboratory is not an
        /// ILaborMeasurement. On success, ReaimMinValue, ReaimMaxValue and their H and V positions
        /// are zeroed and ReaimDone is cleared, so _m_FPassed ignores reaim results until a new
        /// reaim is marked done.
        /// </summary>
        public override bool StartExecuting(ILaboratory labor) {
            if (!base.StartExecuting(labor))
              return false;

            ILaborMeasurement measlabor = labor as ILaborMeasurement;
            // This check comes after base.StartExecuting has already returned true, so a false
            // here is returned after the base start has run.
            if (measlabor == null) return false;
            ReaimMinValue = 0f;
            ReaimMinH = 0f;
            ReaimMinV = 0f;
            ReaimMaxValue = 0f;
            ReaimMaxH = 0f;
            ReaimMaxV = 0f;
            ReaimDone = false;

            IMeasureDevice measureDevice = null;
            // TryGetObject runs once for the check and again for the cast. A device is accepted
            // only if the resolved object's value implements IMeasureDevice; otherwise no wait
            // happens.
            if (measlabor.MeasureDevice.IsValid() && TryGetObject(measlabor.MeasureDevice) != null)
                measureDevice = (TryGetObject(measlabor.MeasureDevice) as IComplexProperty)?.ObjectValue as IMeasureDevice;

            if (measureDevice != null) {
              int msecsTotal;
              string messageSuffix;
              // The remaining wait comes back as the return value, and the configured total and a
              // message suffix come back through out parameters; all three are passed to the wait
              // dialog.
              int msecsLeft = measureDevice.MsecsToWaitBeforeMeasurement(out msecsTotal, out messageSuffix);
              // The wait dialog is shown only when a wait time is configured and part of it is
              // still left. The wait is then reset so the next measurement does not show the
              // dialog again.
              if (0 < msecsTotal && 0 < msecsLeft) {
                labor._MessageWaitDialog(LaborStatus.WaitForMeasureDevice, msecsTotal, msecsLeft, messageSuffix);
                measureDevice.ResetWaitBeforeMeasurement();
              }
            }

            // Null here means no local range is active yet. A StopExecuting without a prior
            // _SetLocalRange therefore resets the device rather than restoring a range from an
            // earlier run.
            m_SaveRange = ObjectID.Null;

            return true;
          }


          /// <summary>
          /// Restores the measuring range before the base stop runs. The restore does nothing when
          /// labor is not an ILaborMeasurement.
          /// </summary>
          public override ObjectID StopExecuting(ILaboratory labor) {
            _ResetLocalRange(labor as ILaborMeasurement);
            return base.StopExecuting(labor);
          }

        /// <summary>
        /// Switches the laboratory's measuring device to localRange and first remembers the range
        /// that was active. A null laboratory, a null range or a range that is already active
        /// changes nothing, so m_SaveRange keeps its value. A second switch within one execution
        /// overwrites the saved value with the range set by the first switch.
        /// </summary>
        protected void _SetLocalRange(ILaborMeasurement? labor, ObjectID localRange) {
            if (labor==null || localRange.IsNull() || localRange==labor.LastRangeID)
                return;
            m_SaveRange = labor.LastRangeID;
            // The same logical device is kept; only its range changes.
            labor._SetMeasureDevice(labor.LogicalDevice, localRange);
        }

        /// <summary>
        /// Undoes _SetLocalRange at the end of execution. When labor._AbortCommand() returns true,
        /// the device is left as it is. Otherwise a saved range is set again on the logical device,
        /// and without a saved range the device is reset.
        /// </summary>
        protected void _ResetLocalRange(ILaborMeasurement? labor) {
            if (labor==null || labor._AbortCommand())
                return;
            if (m_SaveRange.IsValid())
                labor._SetMeasureDevice(labor.LogicalDevice, m_SaveRange);
            else
                labor._ResetMeasureDevice();
        }

        /// <summary>
        /// Maps the value stored in speedProperty through the goniometer's speed dictionary. When
        /// the current value is found as a key, the property is overwritten with the mapped value.
        /// When the dictionary or the key is missing, the value is kept. A null goniometer or
        /// property returns at once.
        /// </summary>
        protected void _CheckSpeed(ILaborGoniometer? gonio, IValueProperty<ObjectID> speedProperty) {
            if (gonio==null || speedProperty==null)
                return;

            Dictionary speedMap = ((IObjectAccess)_Repository).TryGet<Dictionary>(gonio.SpeedMap);
            // The null-conditional call leaves speedKV null when the speed map does not resolve,
            // so a missing map simply keeps the stored speed.
            KeyValue speedKV = speedMap?._FindKeyValue(speedProperty.Value);
            if (speedKV != null)//consistency check
                speedProperty.Value = speedKV.Value;
        }

        /// <summary>This method is meant to handle the case, that the reaim-command is terminated by emergency abort. So the command
        /// will not complete and the results must reside inside the command properties as they do not come into play with the final result.
        /// </summary>
        /// <returns>position where the extreme result was detected.</returns>
        public virtual TORDAVAN.General.Result _GetPosition(ObjectID positionTypeID) {
            // Returns null until the command has reached csDone. MinimumPosition selects the min
            // positions, and every other position type ID, not only a maximum one, selects the max
            // positions.
            if (!State.Equals(CommandState.csDone))
                return null;
            if (positionTypeID.Equals(TORDAVAN.UserClient.Datatypes.PositionType.MinimumPosition)) {
              float h = minHPosition;
              float v = minVPosition;
              return new ResultPosition(1, h, v);
            } else {
              float h = maxHPosition;
              float v = maxVPosition;
              return new ResultPosition(1, h, v);
            }
        }


    /// <summary>Complete the import of a Optical Assistant file, that has been converted from another
    /// format by the MeasurementConverter in the OA.
    /// <param name="context">OAimportcontext addittional informations related with the OA import
    /// are stored here</param>
    /// </summary>
    public override void _CompleteOAimport(VELNENEX.Core.ImportOAContext context) {
        // Only commands in mCd are converted. Afterwards the unit is Cd, so a second call leaves
        // the expressions unchanged. Each non-empty limit expression is wrapped and divided by
        // 1000: for example, "12.5" becomes "(12.5)/1000.0". The parentheses keep an expression
        // such as "a+b" divided as a whole. Empty limits stay empty.
        if (ResultUnit.Equals(UnitType.mCd))
        {
            ResultUnit = UnitType.Cd;
            if (!string.IsNullOrEmpty(lowerLimitSpec.Expression)) {
                lowerLimitSpec.Expression = "(" + lowerLimitSpec.Expression + ")/1000.0";
            }
            if (!string.IsNullOrEmpty(upperLimitSpec.Expression)) {
                upperLimitSpec.Expression = "(" + upperLimitSpec.Expression + ")/1000.0";
            }
        }
    }



    /// <summary>
    /// Checks the lower and upper limits separately and passes only when both checks pass; a check
    /// that is switched off counts as passed. testMin and testMax choose which extreme is compared.
    /// With only testMax set, the maximum is also compared against the lower limit. With only
    /// testMin set, the minimum is also compared against the upper limit. In every other
    /// combination the minimum is compared against lowLim and the maximum against uppLim.
    /// </summary>
    private bool _m_FPassed(float lowLim, float uppLim, float minMainResult, float maxMainResult,
                            float minReaimResult, float maxReaimResult, bool testMin, bool testMax) {
      float result;
      bool passedLow;
      // The lower check is active only for lowLim above 0. For example, lowLim 0 switches it off,
      // so even a negative minimum passes the lower side.
      if (0 < lowLim) {
        passedLow = false;
        if (!testMin && testMax) {//only MAX is to be tested now
            result = maxMainResult;
        } else {//default also when testMin && testMax
            result = minMainResult;
        }
        if (lowLim <= result)
          passedLow = true;
        // When reaim is enabled and done, the reaim result replaces the main result instead of
        // being added to it. For example, with lowLim 10, minMain 8 and minReaim 12 the lower
        // check passes, while minMain 12 and minReaim 8 fail it.
        if (DoReaim && ReaimDone) {
            passedLow = false;
            if (!testMin && testMax) {//only MAX is to be tested now
                result = maxReaimResult;
            } else {//default also when testMin && testMax
                result = minReaimResult;
            }
           if (lowLim <= result)
            passedLow = true;
        }
      } else
        passedLow = true;

      bool passedUpp;
      // An upper limit at or below the lower limit switches the upper check off. For example,
      // lowLim 10 with uppLim 0 checks only the lower side, and lowLim 0 with uppLim 0 passes
      // every result.
      if (lowLim < uppLim) {
        passedUpp = false;
        if (testMin && !testMax) {//only MIN is to be tested now
            result = minMainResult;
        } else {//default also when testMin && testMax
            result = maxMainResult;
        }

        if (result <= uppLim)
          passedUpp = true;

        // Same replacement as on the lower side. For example, uppLim 50, maxMain 55 and maxReaim
        // 45 pass, because only the reaim maximum is compared.
        if (DoReaim && ReaimDone) {
            passedUpp = false;
            if (testMin && !testMax) {//only MIN is to be tested now
                result = minReaimResult;
            } else {//default also when testMin && testMax
                result = maxReaimResult;
            }
            if (result <= uppLim)
            passedUpp = true;
        }
      } else
        passedUpp = true;

      // Worked case with both tests on and no reaim, lowLim 10 and uppLim 50: min 12 with max 48
      // passes, min 8 fails low, and max 55 fails high.
      bool passed = passedLow && passedUpp;
      return passed;
    }

    /// <summary>
    /// Limit check for expressions. The main minimum is the smaller of the graded and the plain
    /// minimum result, and the main maximum is the larger of the graded and the plain maximum. This
    /// can only widen the tested span: minResult 12 with minGradedResult 9 compares 9 against the
    /// lower limit. The reaim results are passed without this mixing.
    /// </summary>
    public bool _func_FPassed(IDependenceTarget target, float lowLim, float uppLim) {
      float minMainResult = Math.Min(_prop_minGradedResult.GetValue(target), _prop_minResult.GetValue(target));
      float maxMainResult = Math.Max(_prop_maxGradedResult.GetValue(target), _prop_maxResult.GetValue(target));
      float minReaimResult = _prop_ReaimMinResult.GetValue(target);
      float maxReaimResult = _prop_ReaimMaxResult.GetValue(target);

      return _m_FPassed(lowLim, uppLim, minMainResult, maxMainResult,
                        minReaimResult, maxReaimResult, _prop_miniTest.GetValue(target), _prop_maxiTest.GetValue(target));
    }

    /// <summary>
    /// Returns the first limit extension of the parent Measurement that fits, or null when there is
    /// no Measurement ancestor, no extension fits, or the list is empty. Extensions are visited in
    /// list order; IDs that do not resolve are skipped, and an invalid ID ends the scan.
    /// </summary>
    public LimitAdjust _func_FPassedExtended(IDependenceTarget target, float loli, float upli) {
      float minMainResult = Math.Min(_prop_minGradedResult.GetValue(target), _prop_minResult.GetValue(target));
      float maxMainResult = Math.Max(_prop_maxGradedResult.GetValue(target), _prop_maxResult.GetValue(target));
      float minReaimResult = _prop_ReaimMinResult.GetValue(target);
      float maxReaimResult = _prop_ReaimMaxResult.GetValue(target);

      Measurement measurement = _FindParent<Measurement>();
      if (measurement == null)
        return null;

      LimitAdjust limitAdjust = null;
      // With an empty list the loop never runs and null is returned.
      if (0 < measurement.LimitExtensions.Count) {
        int index = 0;
        // An invalid first ID stops the scan before any extension is checked.
        ObjectID extensionID = measurement.LimitExtensions[index];
        while (extensionID.IsValid()) {
          LimitAdjust extension = this._Repository.tryGet<LimitAdjust>(extensionID);
          if (extension != null) {
            // Only an extension whose two adjust factors are both above 0.0001 is checked against
            // the results.
            if (0.0001f < extension.MinimumAdjust && 0.0001f < extension.MaximumAdjust) {
              // The limits are scaled by the extension's factors. For example, loli 10 and upli 50
              // with adjusts 0.9 and 1.1 are checked as 9 and 55, so a minimum of 9.5 that fails
              // the plain limit passes here.
              if (!_m_FPassed(loli * extension.MinimumAdjust, upli * extension.MaximumAdjust,
                              minMainResult, maxMainResult, minReaimResult, maxReaimResult, _prop_miniTest.GetValue(target), _prop_maxiTest.GetValue(target))) {
                index++;
                if (index < measurement.LimitExtensions.Count)
                  extensionID = measurement.LimitExtensions[index];
                else
                  extensionID = ObjectID.Null;
                // A failing extension moves to the next ID; continue skips the shared advance
                // below so the index is not incremented twice.
                continue;
              }
              limitAdjust = extension;
              break;
            }
            // Reached when either adjust factor is 0.0001 or less. Such an extension is returned
            // without checking any results.
            limitAdjust = extension;
            break;
          }
          // Advances past an ID that did not resolve to a LimitAdjust.
          index++;
          if (index < measurement.LimitExtensions.Count)
            extensionID = measurement.LimitExtensions[index];
          else
            extensionID = ObjectID.Null;
        }
      }
      return limitAdjust;
    }

    /// <summary>
    /// Resolves a group member by name and returns it when it is a MeasureCommand; otherwise it
    /// logs why and returns null. Unlike MRmax and MRmin, it does not check Group first, so for an
    /// empty group the lookup still runs and ShowInfo reports the empty Group ID.
    /// </summary>
    public MeasureCommand _func_MC(IDependenceTarget target, string commandname) {
      VELNENEX.Core.Object member = _GroupMember(target, commandname);
      MeasureCommand result = member as MeasureCommand;
      if (result != null)
        return result;

      // A member that exists but has another type gets a different warning from a name that was
      // not found.
      if (member != null)
        ShowMember("MC", target, member);
      else
        ShowInfo("MC", target, commandname);
      return null;
    }

    /// <summary>
    /// Returns the maximum result of a named group member, read through the target. It returns 0
    /// for an empty group without logging, and 0 with a warning for a missing member or one that is
    /// not a MeasureCommand, so a real 0 looks the same as a failed lookup.
    /// </summary>
    public float _func_MRmax(IDependenceTarget target, string name) {
      if (Group.IsNull()) return 0;
      VELNENEX.Core.Object member = _GroupMember(target, name);
      MeasureCommand command = member as MeasureCommand;
      if (command != null)
        return command._prop_maxResult.GetValue(target);

      if (member != null)
        ShowMember("MRmax", target, member);
      else
        ShowInfo("MRmax", target, name);
      return 0;
    }

    /// <summary>
    /// Minimum counterpart of _func_MRmax, with the same 0 return for an empty group or a failed
    /// lookup.
    /// </summary>
    public float _func_MRmin(IDependenceTarget target, string name) {
      if (Group.IsNull()) return 0;
      VELNENEX.Core.Object member = _GroupMember(target, name);
      MeasureCommand command = member as MeasureCommand;
      if (command != null)
        return command._prop_minResult.GetValue(target);

      if (member != null)
        ShowMember("MRmin", target, member);
      else
        ShowInfo("MRmin", target, name);
      return 0;
    }

    /// <summary>
    /// Warns that the name matched an object that is not a MeasureCommand, giving that object's
    /// complex type and name and this command's path and ID.
    /// </summary>
    private void ShowMember(string funcname, IDependenceTarget target, VELNENEX.Core.Object groupMember) {
      Log.Warn($"{funcname}: GroupMember {groupMember._ComplexType.Name}[{groupMember.Name}] is not MeasureCommand in {FullPath()} ID={ObjectID}");
    }

    /// <summary>
    /// Separates the reasons a member lookup came back empty: an empty Group ID, a parent that is
    /// not a ListOfCommands, or a name with no sibling. Names are compared after trimming both
    /// sides, so " A1 " matches a sibling named "A1".
    /// </summary>
    private void ShowInfo(string funcname, IDependenceTarget target, string name) {
      if (Group.IsValid()) {
        string trimmed = name.Trim();
        // The sibling list is taken from this command's own parent, not from the group.
        ListOfCommands parentLC = TryGetObject(Parent)?.ObjectValue as ListOfCommands;
        if (parentLC == null) {
          Log.Warn($"{funcname}: NOT a GroupMember1 >{trimmed}< in {FullPath()} ID={ObjectID} Gr={Group}");
          return;
        }

        // If a sibling with the trimmed name exists, the method returns without any warning.
        foreach (ObjectID commandID in parentLC.Commands) {
          VELNENEX.Core.Object command = TryGetObject(commandID)?.ObjectValue;
          if (command != null && command.Name.Trim().Equals(trimmed))
            return;
        }
        Log.Warn($"{funcname}: NOT a GroupMember2 >{trimmed}< in {FullPath()} ID={ObjectID} Gr={Group}");
      } else
        Log.Warn($"{funcname}: empty Group-ID in {FullPath()} ID={ObjectID}");
    }

        /// <summary>
        /// Takes the units from the import context and the limit expressions from its SOLLMIN and
        /// SOLLMAX entries; a null context also skips the base import. The mini and maxi flags are
        /// set last through a virtual hook that subclasses may override.
        /// </summary>
        public override void _ImportClipper(ImportClipperContext context) {
          if (context == null) return;
          base._ImportClipper(context);

          ResultUnit = context.ResultUnit;
          PositionUnit = context.PositionUnit;
          // Only the expression text of the limit specs is replaced; the plain float limits are
          // not touched here.
          lowerLimitSpec.Expression = context.GetString("SOLLMIN");
          upperLimitSpec.Expression = context.GetString("SOLLMAX");
          _ImportClipperMiniMaxiTest(context);
        }
    /// <summary>
    /// Decodes the MIN_MAX bit field: bit 1 enables miniTest and bit 2 enables maxiTest. For
    /// example, 3 enables both, 2 enables only maxiTest and 0 enables neither. Other bits are
    /// ignored.
    /// </summary>
    protected virtual void _ImportClipperMiniMaxiTest(ImportClipperContext context) {
      int e = context.GetInt("MIN_MAX");
      miniTest = (e & 1) != 0;
      maxiTest = (e & 2) != 0;
    }

    /// <summary>
    /// Copies the current distance and result unit into the device fields, so that SetResultUnit's
    /// fallback for a null scope gives back the same values.
    /// </summary>
    public virtual void _Update_1v6() {
      DeviceDistance = Distance;
      DeviceUnit = ResultUnit;
    }

    /// <summary>
    /// maxResult divided by maxValue; for example, maxResult 200 with maxValue 50 gives 4. Float
    /// division does not throw: maxValue 0 yields infinity, or NaN when maxResult is also 0.
    /// </summary>
    public float GetResultFactor() {
      return maxResult / maxValue;
    }
            /// <summary>
            /// Pattern shared by every property below. The first read creates the property object
            /// from its field GUID, and the setter replaces the object itself rather than its
            /// value, so assigning null makes the next read create a new one.
            /// </summary>
            public virtual IValueProperty<ObjectID> _prop_DeviceUnit { // Normal
              get {
                if (_m_prop_DeviceUnit == null)
                  _CreateProperty(_fieldID_DeviceUnit, ref _m_prop_DeviceUnit);
                return _m_prop_DeviceUnit;
              }
              set {
                _m_prop_DeviceUnit = value;
              }
            }

            /// <summary>
            /// Each field GUID is passed to _CreateProperty, which ties the property to its own
            /// field ID. DeviceUnit is read by SetResultUnit as the fallback unit and written by
            /// _Update_1v6.
            /// </summary>
            public static readonly System.Guid _fieldID_DeviceUnit = new System.Guid("01a041a4-d88f-4862-8b03-221596d30e30");
            /// <summary>
            ///The device's unit of measure e.g. ObjectID.Lx; 
            ///  the value is replicated at result.ResultUnit</summary>
            public ObjectID DeviceUnit { // Normal
              get {
                return _prop_DeviceUnit.Value;
              }
              set {
                _prop_DeviceUnit.Value = value;
              }
            }

            /// <summary>
            /// DeviceDistance is the fallback distance that SetResultUnit copies into Distance when
            /// no scope is given; _Update_1v6 fills it from Distance.
            /// </summary>
            public virtual IValueProperty<float> _prop_DeviceDistance { // Normal
              get {
                if (_m_prop_DeviceDistance == null)
                  _CreateProperty(_fieldID_DeviceDistance, ref _m_prop_DeviceDistance);
                return _m_prop_DeviceDistance;
              }
              set {
                _m_prop_DeviceDistance = value;
              }
            }

            public static readonly System.Guid _fieldID_DeviceDistance = new System.Guid("03824c57-201e-4046-b076-f95cce2e31e2");
            /// <summary>
            ///The measuring distance</summary>
            public float DeviceDistance { // Normal
              get {
                return _prop_DeviceDistance.Value;
              }
              set {
                _prop_DeviceDistance.Value = value;
              }
            }

            /// <summary>
            /// minDeviceValue, like maxDeviceValue below, is not read or written by the methods of
            /// this class.
            /// </summary>
            public virtual IValueProperty<float> _prop_minDeviceValue { // Normal
              get {
                if (_m_prop_minDeviceValue == null)
                  _CreateProperty(_fieldID_minDeviceValue, ref _m_prop_minDeviceValue);
                return _m_prop_minDeviceValue;
              }
              set {
                _m_prop_minDeviceValue = value;
              }
            }

            public static readonly System.Guid _fieldID_minDeviceValue = new System.Guid("1ed10dab-efc9-4e4a-94ff-3794e823662f");
            /// <summary>
            ///The measured minimum value raw in unit of measuring device (eg Cd)</summary>
            public float minDeviceValue { // Normal
              get {
                return _prop_minDeviceValue.Value;
              }
              set {
                _prop_minDeviceValue.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_maxDeviceValue { // Normal
              get {
                if (_m_prop_maxDeviceValue == null)
                  _CreateProperty(_fieldID_maxDeviceValue, ref _m_prop_maxDeviceValue);
                return _m_prop_maxDeviceValue;
              }
              set {
                _m_prop_maxDeviceValue = value;
              }
            }

            public static readonly System.Guid _fieldID_maxDeviceValue = new System.Guid("e1236349-d15b-4e39-b859-e8bb4a93969a");
            /// <summary>
            ///The measured maximum value raw in unit of measuring device (eg Cd)</summary>
            public float maxDeviceValue { // Normal
              get {
                return _prop_maxDeviceValue.Value;
              }
              set {
                _prop_maxDeviceValue.Value = value;
              }
            }

            /// <summary>
            /// PositionUnit is hidden from the debugger view, like several properties below, and
            /// _ImportClipper sets it from the import context.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<ObjectID> _prop_PositionUnit { // default: Millimeter == PositionType.Linear
              get {
                if (_m_prop_PositionUnit == null)
                  _CreateProperty(_fieldID_PositionUnit, ref _m_prop_PositionUnit);
                return _m_prop_PositionUnit;
              }
              set {
                _m_prop_PositionUnit = value;
              }
            }

            public static readonly System.Guid _fieldID_PositionUnit = new System.Guid("34972c93-7021-408b-a156-358847a9f087");
            /// <summary>
            ///The unit in which the positions of measurement are published. All positions are stored with this parameter. MM, Rad</summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ObjectID PositionUnit { // default: Millimeter == PositionType.Linear
              get {
                return _prop_PositionUnit.Value;
              }
              set {
                _prop_PositionUnit.Value = value;
              }
            }

            /// <summary>
            /// ResultUnit is cleared to ObjectID.Null by ResetResultUnit, set by SetResultUnit,
            /// _ImportClipper and _CompleteOAimport, and turned into the scope's unit by the Scope
            /// getter.
            /// </summary>
            public virtual IValueProperty<ObjectID> _prop_ResultUnit { // Normal
              get {
                if (_m_prop_ResultUnit == null)
                  _CreateProperty(_fieldID_ResultUnit, ref _m_prop_ResultUnit);
                return _m_prop_ResultUnit;
              }
              set {
                _m_prop_ResultUnit = value;
              }
            }

            public static readonly System.Guid _fieldID_ResultUnit = new System.Guid("4fc149cb-2a67-4d9d-b798-e42ff2188193");
            public ObjectID ResultUnit { // Normal
              get {
                return _prop_ResultUnit.Value;
              }
              set {
                _prop_ResultUnit.Value = value;
              }
            }

            /// <summary>
            /// Distance is used by the Scope getter only when no program is found; SetResultUnit
            /// writes it from the scope's target or from DeviceDistance.
            /// </summary>
            public virtual IValueProperty<float> _prop_Distance { // Normal
              get {
                if (_m_prop_Distance == null)
                  _CreateProperty(_fieldID_Distance, ref _m_prop_Distance);
                return _m_prop_Distance;
              }
              set {
                _m_prop_Distance = value;
              }
            }

            public static readonly System.Guid _fieldID_Distance = new System.Guid("25a737c2-043d-4d3b-8630-4764758c25c1");
            public float Distance { // Normal
              get {
                return _prop_Distance.Value;
              }
              set {
                _prop_Distance.Value = value;
              }
            }

            /// <summary>
            /// Factor is not read or written by the methods of this class.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_Factor { // Normal
              get {
                if (_m_prop_Factor == null)
                  _CreateProperty(_fieldID_Factor, ref _m_prop_Factor);
                return _m_prop_Factor;
              }
              set {
                _m_prop_Factor = value;
              }
            }

            public static readonly System.Guid _fieldID_Factor = new System.Guid("9ad0a7f2-f58b-4678-b9c6-1770410fbe9f");
            /// <summary>
            ///The intensity factor in minValue and loli (eg. lx/Cd*m);
            ///  For commands depending on device measuring distance, also the factor is continuously corrected to maintain a constant intensity.</summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float Factor { // Normal
              get {
                return _prop_Factor.Value;
              }
              set {
                _prop_Factor.Value = value;
              }
            }

            /// <summary>
            /// minValue is zeroed by Reset together with maxValue and the four positions.
            /// </summary>
            public virtual IValueProperty<float> _prop_minValue { // Normal
              get {
                if (_m_prop_minValue == null)
                  _CreateProperty(_fieldID_minValue, ref _m_prop_minValue);
                return _m_prop_minValue;
              }
              set {
                _m_prop_minValue = value;
              }
            }

            public static readonly System.Guid _fieldID_minValue = new System.Guid("c68e0ab6-af5f-4f25-b8bd-5b0799c69c61");
            public float minValue { // Normal
              get {
                return _prop_minValue.Value;
              }
              set {
                _prop_minValue.Value = value;
              }
            }

            /// <summary>
            /// minResult is read by _func_FPassed, which tests the smaller of this value and
            /// minGradedResult, and by another command's _func_MRmin.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_minResult { // Normal
              get {
                if (_m_prop_minResult == null)
                  _CreateProperty(_fieldID_minResult, ref _m_prop_minResult);
                return _m_prop_minResult;
              }
              set {
                _m_prop_minResult = value;
              }
            }

            public static readonly System.Guid _fieldID_minResult = new System.Guid("0ffdd26f-6a04-4d01-93d0-066c74ec3efe");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float minResult { // Normal
              get {
                return _prop_minResult.Value;
              }
              set {
                _prop_minResult.Value = value;
              }
            }

            /// <summary>
            /// minHPosition and minVPosition make up the position that _GetPosition returns for
            /// MinimumPosition once the command is done; Reset zeroes both.
            /// </summary>
            public virtual IValueProperty<float> _prop_minHPosition { // Normal
              get {
                if (_m_prop_minHPosition == null)
                  _CreateProperty(_fieldID_minHPosition, ref _m_prop_minHPosition);
                return _m_prop_minHPosition;
              }
              set {
                _m_prop_minHPosition = value;
              }
            }

            public static readonly System.Guid _fieldID_minHPosition = new System.Guid("b0a4fb91-c803-4695-aec0-617d46305d02");
            public float minHPosition { // Normal
              get {
                return _prop_minHPosition.Value;
              }
              set {
                _prop_minHPosition.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_minVPosition { // Normal
              get {
                if (_m_prop_minVPosition == null)
                  _CreateProperty(_fieldID_minVPosition, ref _m_prop_minVPosition);
                return _m_prop_minVPosition;
              }
              set {
                _m_prop_minVPosition = value;
              }
            }

            public static readonly System.Guid _fieldID_minVPosition = new System.Guid("5040ee0f-37ba-4c55-826c-8090ee6b6672");
            public float minVPosition { // Normal
              get {
                return _prop_minVPosition.Value;
              }
              set {
                _prop_minVPosition.Value = value;
              }
            }

            /// <summary>
            /// miniTest is passed to _m_FPassed as testMin and is set from bit 1 of MIN_MAX during
            /// clipper import.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_miniTest { // true
              get {
                if (_m_prop_miniTest == null)
                  _CreateProperty(_fieldID_miniTest, ref _m_prop_miniTest);
                return _m_prop_miniTest;
              }
              set {
                _m_prop_miniTest = value;
              }
            }

            public static readonly System.Guid _fieldID_miniTest = new System.Guid("00cb8c8b-4fbb-443f-8bdb-802474b075b2");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool miniTest { // true
              get {
                return _prop_miniTest.Value;
              }
              set {
                _prop_miniTest.Value = value;
              }
            }

            /// <summary>
            /// lowerLimitAdjust is not read by the methods of this class; _func_FPassedExtended
            /// scales the lower limit with each LimitAdjust's MinimumAdjust instead.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_lowerLimitAdjust { // Normal
              get {
                if (_m_prop_lowerLimitAdjust == null)
                  _CreateProperty(_fieldID_lowerLimitAdjust, ref _m_prop_lowerLimitAdjust);
                return _m_prop_lowerLimitAdjust;
              }
              set {
                _m_prop_lowerLimitAdjust = value;
              }
            }

            public static readonly System.Guid _fieldID_lowerLimitAdjust = new System.Guid("74b06ee4-4780-4858-bff2-77ba1d419cd9");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float lowerLimitAdjust { // Normal
              get {
                return _prop_lowerLimitAdjust.Value;
              }
              set {
                _prop_lowerLimitAdjust.Value = value;
              }
            }

            /// <summary>
            /// lowerLimit is a plain float limit; the limit checks in this class take their limits
            /// as arguments and do not read it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_lowerLimit { // Normal
              get {
                if (_m_prop_lowerLimit == null)
                  _CreateProperty(_fieldID_lowerLimit, ref _m_prop_lowerLimit);
                return _m_prop_lowerLimit;
              }
              set {
                _m_prop_lowerLimit = value;
              }
            }

            public static readonly System.Guid _fieldID_lowerLimit = new System.Guid("75dcf7b3-c353-47fe-8d21-0739b7fbe285");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float lowerLimit { // Normal
              get {
                return _prop_lowerLimit.Value;
              }
              set {
                _prop_lowerLimit.Value = value;
              }
            }

            /// <summary>
            /// lowerLimitSpec holds the expression form of the lower limit. _ImportClipper sets its
            /// text from SOLLMIN, and _CompleteOAimport divides it by 1000 when converting mCd to
            /// Cd.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<ExpressionValue<float>> _prop_lowerLimitSpec { // For a weather test limit we need the expression; the static float is there for export reasons
              get {
                if (_m_prop_lowerLimitSpec == null)
                  _CreateProperty(_fieldID_lowerLimitSpec, ref _m_prop_lowerLimitSpec);
                return _m_prop_lowerLimitSpec;
              }
              set {
                _m_prop_lowerLimitSpec = value;
              }
            }

            public static readonly System.Guid _fieldID_lowerLimitSpec = new System.Guid("e02f5494-1d32-4036-af63-698291f77505");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ExpressionValue<float> lowerLimitSpec { // For a weather test limit we need the expression; the static float is there for export reasons
              get {
                return _prop_lowerLimitSpec.Value;
              }
              set {
                _prop_lowerLimitSpec.Value = value;
              }
            }

            /// <summary>
            /// maxValue is the divisor in GetResultFactor and is zeroed by Reset.
            /// </summary>
            public virtual IValueProperty<float> _prop_maxValue { // Normal
              get {
                if (_m_prop_maxValue == null)
                  _CreateProperty(_fieldID_maxValue, ref _m_prop_maxValue);
                return _m_prop_maxValue;
              }
              set {
                _m_prop_maxValue = value;
              }
            }

            public static readonly System.Guid _fieldID_maxValue = new System.Guid("be8b30eb-1bcd-483a-82ce-5660b45e499d");
            public float maxValue { // Normal
              get {
                return _prop_maxValue.Value;
              }
              set {
                _prop_maxValue.Value = value;
              }
            }

            /// <summary>
            /// maxResult is read by _func_FPassed, which tests the larger of this value and
            /// maxGradedResult, by GetResultFactor, and by other commands through _func_MRmax.
            /// </summary>
            public virtual IValueProperty<float> _prop_maxResult { // Normal
              get {
                if (_m_prop_maxResult == null)
                  _CreateProperty(_fieldID_maxResult, ref _m_prop_maxResult);
                return _m_prop_maxResult;
              }
              set {
                _m_prop_maxResult = value;
              }
            }

            public static readonly System.Guid _fieldID_maxResult = new System.Guid("241e0796-c98e-485e-8542-e704c5b283cb");
            public float maxResult { // Normal
              get {
                return _prop_maxResult.Value;
              }
              set {
                _prop_maxResult.Value = value;
              }
            }

            /// <summary>
            /// maxHPosition and maxVPosition are returned by _GetPosition for every position type
            /// other than MinimumPosition; Reset zeroes both.
            /// </summary>
            public virtual IValueProperty<float> _prop_maxHPosition { // Normal
              get {
                if (_m_prop_maxHPosition == null)
                  _CreateProperty(_fieldID_maxHPosition, ref _m_prop_maxHPosition);
                return _m_prop_maxHPosition;
              }
              set {
                _m_prop_maxHPosition = value;
              }
            }

            public static readonly System.Guid _fieldID_maxHPosition = new System.Guid("28022950-099a-4ee5-9fdf-59a2bc8b2e2c");
            public float maxHPosition { // Normal
              get {
                return _prop_maxHPosition.Value;
              }
              set {
                _prop_maxHPosition.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_maxVPosition { // Normal
              get {
                if (_m_prop_maxVPosition == null)
                  _CreateProperty(_fieldID_maxVPosition, ref _m_prop_maxVPosition);
                return _m_prop_maxVPosition;
              }
              set {
                _m_prop_maxVPosition = value;
              }
            }

            public static readonly System.Guid _fieldID_maxVPosition = new System.Guid("fc66e881-32f4-4cff-b199-d44fa7337f9a");
            public float maxVPosition { // Normal
              get {
                return _prop_maxVPosition.Value;
              }
              set {
                _prop_maxVPosition.Value = value;
              }
            }

            /// <summary>
            /// maxiTest is passed to _m_FPassed as testMax and is set from bit 2 of MIN_MAX during
            /// clipper import.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_maxiTest { // true
              get {
                if (_m_prop_maxiTest == null)
                  _CreateProperty(_fieldID_maxiTest, ref _m_prop_maxiTest);
                return _m_prop_maxiTest;
              }
              set {
                _m_prop_maxiTest = value;
              }
            }

            public static readonly System.Guid _fieldID_maxiTest = new System.Guid("f0261fd6-937d-4d84-af7f-8d48b2494ced");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool maxiTest { // true
              get {
                return _prop_maxiTest.Value;
              }
              set {
                _prop_maxiTest.Value = value;
              }
            }

            /// <summary>
            /// upperLimitAdjust is not read by the methods of this class; extensions scale the
            /// upper limit with LimitAdjust.MaximumAdjust instead.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_upperLimitAdjust { // Normal
              get {
                if (_m_prop_upperLimitAdjust == null)
                  _CreateProperty(_fieldID_upperLimitAdjust, ref _m_prop_upperLimitAdjust);
                return _m_prop_upperLimitAdjust;
              }
              set {
                _m_prop_upperLimitAdjust = value;
              }
            }

            public static readonly System.Guid _fieldID_upperLimitAdjust = new System.Guid("5e5941be-85c1-433c-bb3a-2add2422e2c5");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float upperLimitAdjust { // Normal
              get {
                return _prop_upperLimitAdjust.Value;
              }
              set {
                _prop_upperLimitAdjust.Value = value;
              }
            }

            /// <summary>
            /// upperLimit is the plain float counterpart of upperLimitSpec and is not read by the
            /// limit checks here.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_upperLimit { // Normal
              get {
                if (_m_prop_upperLimit == null)
                  _CreateProperty(_fieldID_upperLimit, ref _m_prop_upperLimit);
                return _m_prop_upperLimit;
              }
              set {
                _m_prop_upperLimit = value;
              }
            }

            public static readonly System.Guid _fieldID_upperLimit = new System.Guid("c0c512de-dbda-479d-ba74-ebd408fdf38c");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float upperLimit { // Normal
              get {
                return _prop_upperLimit.Value;
              }
              set {
                _prop_upperLimit.Value = value;
              }
            }

            /// <summary>
            /// upperLimitSpec is set from SOLLMAX during clipper import and divided by 1000
            /// together with the lower spec in _CompleteOAimport.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<ExpressionValue<float>> _prop_upperLimitSpec { // For a weather test limit we need the expression; the static float is there for export reasons
              get {
                if (_m_prop_upperLimitSpec == null)
                  _CreateProperty(_fieldID_upperLimitSpec, ref _m_prop_upperLimitSpec);
                return _m_prop_upperLimitSpec;
              }
              set {
                _m_prop_upperLimitSpec = value;
              }
            }

            public static readonly System.Guid _fieldID_upperLimitSpec = new System.Guid("dd295c74-9724-4446-94ff-e3cb36971253");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ExpressionValue<float> upperLimitSpec { // For a weather test limit we need the expression; the static float is there for export reasons
              get {
                return _prop_upperLimitSpec.Value;
              }
              set {
                _prop_upperLimitSpec.Value = value;
              }
            }
            
    /// <summary>
    /// PassedExtended stores an ObjectID that the methods of this class neither read nor write.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public virtual IValueProperty<ObjectID> _prop_PassedExtended {
        get {
            if (_m_prop_PassedExtended == null)
                _CreateProperty(_fieldID_PassedExtended, ref _m_prop_PassedExtended);
            return _m_prop_PassedExtended;
        }
        set {
            _m_prop_PassedExtended = value;
        }
    }

            public static readonly System.Guid _fieldID_PassedExtended = new System.Guid("0e9f17b9-a814-4c48-b8d5-97d74bb48fd6");
            public ObjectID PassedExtended {
              get {
                return _prop_PassedExtended.Value;
              }
              set {
                _prop_PassedExtended.Value = value;
              }
            }

            /// <summary>
            /// ToggleReaim is not read by the methods of this class; reaim handling here depends
            /// only on DoReaim and ReaimDone.
            /// </summary>
            public virtual IValueProperty<bool> _prop_ToggleReaim { // this is to toggle FALSE-TRUE and activate reaim at least one command in measurement
              get {
                if (_m_prop_ToggleReaim == null)
                  _CreateProperty(_fieldID_ToggleReaim, ref _m_prop_ToggleReaim);
                return _m_prop_ToggleReaim;
              }
              set {
                _m_prop_ToggleReaim = value;
              }
            }

            public static readonly System.Guid _fieldID_ToggleReaim = new System.Guid("45650b2d-43e0-4a5c-98cd-28632342c214");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool ToggleReaim { // this is to toggle FALSE-TRUE and activate reaim at least one command in measurement
              get {
                return _prop_ToggleReaim.Value;
              }
              set {
                _prop_ToggleReaim.Value = value;
              }
            }

            /// <summary>
            /// DoReaim is returned by EffectiveReaim and, together with ReaimDone, must be true
            /// before _m_FPassed uses the reaim results.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_DoReaim { // this is to toggle FALSE-TRUE and activate reaim at least one command in measurement
              get {
                if (_m_prop_DoReaim == null)
                  _CreateProperty(_fieldID_DoReaim, ref _m_prop_DoReaim);
                return _m_prop_DoReaim;
              }
              set {
                _m_prop_DoReaim = value;
              }
            }

            public static readonly System.Guid _fieldID_DoReaim = new System.Guid("ae6624b8-cbed-4237-8d2a-fe1fef6d8b41");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool DoReaim { // this is to toggle FALSE-TRUE and activate reaim at least one command in measurement
              get {
                return _prop_DoReaim.Value;
              }
              set {
                _prop_DoReaim.Value = value;
              }
            }

            /// <summary>
            /// ReaimDone is cleared by Reset and by StartExecuting. While it is false, _m_FPassed
            /// checks only the main results, even when DoReaim is set.
            /// </summary>
            public virtual IValueProperty<bool> _prop_ReaimDone { // Normal
              get {
                if (_m_prop_ReaimDone == null)
                  _CreateProperty(_fieldID_ReaimDone, ref _m_prop_ReaimDone);
                return _m_prop_ReaimDone;
              }
              set {
                _m_prop_ReaimDone = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimDone = new System.Guid("f990884c-a8ec-4a90-a7af-82ebe172da1f");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool ReaimDone { // Normal
              get {
                return _prop_ReaimDone.Value;
              }
              set {
                _prop_ReaimDone.Value = value;
              }
            }

            /// <summary>
            /// ReaimMinValue is zeroed by StartExecuting together with ReaimMinH, ReaimMinV and
            /// their max counterparts.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMinValue { // Normal
              get {
                if (_m_prop_ReaimMinValue == null)
                  _CreateProperty(_fieldID_ReaimMinValue, ref _m_prop_ReaimMinValue);
                return _m_prop_ReaimMinValue;
              }
              set {
                _m_prop_ReaimMinValue = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMinValue = new System.Guid("20c9bf90-d723-4336-8bbc-1ec56938dc71");
            public float ReaimMinValue { // Normal
              get {
                return _prop_ReaimMinValue.Value;
              }
              set {
                _prop_ReaimMinValue.Value = value;
              }
            }

            /// <summary>
            /// ReaimMinResult is the reaim minimum used by _m_FPassed. StartExecuting does not zero
            /// it, but it clears ReaimDone, so an old value is ignored until a new reaim is marked
            /// done.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMinResult { // Normal
              get {
                if (_m_prop_ReaimMinResult == null)
                  _CreateProperty(_fieldID_ReaimMinResult, ref _m_prop_ReaimMinResult);
                return _m_prop_ReaimMinResult;
              }
              set {
                _m_prop_ReaimMinResult = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMinResult = new System.Guid("7e4117e5-4711-f1ed-0105-000000000018");
            public float ReaimMinResult { // Normal
              get {
                return _prop_ReaimMinResult.Value;
              }
              set {
                _prop_ReaimMinResult.Value = value;
              }
            }

            /// <summary>
            /// The reaim positions are zeroed by StartExecuting but are not otherwise read by the
            /// methods of this class.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMinH { // Normal
              get {
                if (_m_prop_ReaimMinH == null)
                  _CreateProperty(_fieldID_ReaimMinH, ref _m_prop_ReaimMinH);
                return _m_prop_ReaimMinH;
              }
              set {
                _m_prop_ReaimMinH = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMinH = new System.Guid("7e4117e5-4711-f1ed-0105-000000000019");
            public float ReaimMinH { // Normal
              get {
                return _prop_ReaimMinH.Value;
              }
              set {
                _prop_ReaimMinH.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_ReaimMinV { // Normal
              get {
                if (_m_prop_ReaimMinV == null)
                  _CreateProperty(_fieldID_ReaimMinV, ref _m_prop_ReaimMinV);
                return _m_prop_ReaimMinV;
              }
              set {
                _m_prop_ReaimMinV = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMinV = new System.Guid("7e4117e5-4711-f1ed-0105-000000000020");
            public float ReaimMinV { // Normal
              get {
                return _prop_ReaimMinV.Value;
              }
              set {
                _prop_ReaimMinV.Value = value;
              }
            }

            /// <summary>
            /// ReaimMaxValue is zeroed by StartExecuting along with the other reaim values and
            /// positions.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMaxValue { // Normal
              get {
                if (_m_prop_ReaimMaxValue == null)
                  _CreateProperty(_fieldID_ReaimMaxValue, ref _m_prop_ReaimMaxValue);
                return _m_prop_ReaimMaxValue;
              }
              set {
                _m_prop_ReaimMaxValue = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMaxValue = new System.Guid("eecd48c3-2df4-4747-8412-882067507dc9");
            public float ReaimMaxValue { // Normal
              get {
                return _prop_ReaimMaxValue.Value;
              }
              set {
                _prop_ReaimMaxValue.Value = value;
              }
            }

            /// <summary>
            /// ReaimMaxResult is the reaim maximum for _m_FPassed and is read only when DoReaim and
            /// ReaimDone are both true.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMaxResult { // Normal
              get {
                if (_m_prop_ReaimMaxResult == null)
                  _CreateProperty(_fieldID_ReaimMaxResult, ref _m_prop_ReaimMaxResult);
                return _m_prop_ReaimMaxResult;
              }
              set {
                _m_prop_ReaimMaxResult = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMaxResult = new System.Guid("88749436-e764-447f-aa58-d1df5892dd16");
            public float ReaimMaxResult { // Normal
              get {
                return _prop_ReaimMaxResult.Value;
              }
              set {
                _prop_ReaimMaxResult.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_ReaimMaxH { // Normal
              get {
                if (_m_prop_ReaimMaxH == null)
                  _CreateProperty(_fieldID_ReaimMaxH, ref _m_prop_ReaimMaxH);
                return _m_prop_ReaimMaxH;
              }
              set {
                _m_prop_ReaimMaxH = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMaxH = new System.Guid("76dfe275-fe7e-48f0-b75e-a398c9b1b8c5");
            public float ReaimMaxH { // Normal
              get {
                return _prop_ReaimMaxH.Value;
              }
              set {
                _prop_ReaimMaxH.Value = value;
              }
            }

            public virtual IValueProperty<float> _prop_ReaimMaxV { // Normal
              get {
                if (_m_prop_ReaimMaxV == null)
                  _CreateProperty(_fieldID_ReaimMaxV, ref _m_prop_ReaimMaxV);
                return _m_prop_ReaimMaxV;
              }
              set {
                _m_prop_ReaimMaxV = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMaxV = new System.Guid("3ca7206c-5fd3-4361-ac14-86babdb40e0a");
            public float ReaimMaxV { // Normal
              get {
                return _prop_ReaimMaxV.Value;
              }
              set {
                _prop_ReaimMaxV.Value = value;
              }
            }

            /// <summary>
            /// ReaimMinGradedResult is not part of the limit check: _func_FPassed mixes graded
            /// values only into the main results, never into the reaim results.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMinGradedResult { // Normal
              get {
                if (_m_prop_ReaimMinGradedResult == null)
                  _CreateProperty(_fieldID_ReaimMinGradedResult, ref _m_prop_ReaimMinGradedResult);
                return _m_prop_ReaimMinGradedResult;
              }
              set {
                _m_prop_ReaimMinGradedResult = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMinGradedResult = new System.Guid("1e9187e2-8cae-4828-a908-445c9f1011e2");
            public float ReaimMinGradedResult { // Normal
              get {
                return _prop_ReaimMinGradedResult.Value;
              }
              set {
                _prop_ReaimMinGradedResult.Value = value;
              }
            }

            /// <summary>
            /// ReaimMaxGradedResult, like its minimum counterpart, is stored but not used by the
            /// limit checks of this class.
            /// </summary>
            public virtual IValueProperty<float> _prop_ReaimMaxGradedResult { // Normal
              get {
                if (_m_prop_ReaimMaxGradedResult == null)
                  _CreateProperty(_fieldID_ReaimMaxGradedResult, ref _m_prop_ReaimMaxGradedResult);
                return _m_prop_ReaimMaxGradedResult;
              }
              set {
                _m_prop_ReaimMaxGradedResult = value;
              }
            }

            public static readonly System.Guid _fieldID_ReaimMaxGradedResult = new System.Guid("d72339a1-0a1c-4000-a2e1-2fee462d3d5d");
            public float ReaimMaxGradedResult { // Normal
              get {
                return _prop_ReaimMaxGradedResult.Value;
              }
              set {
                _prop_ReaimMaxGradedResult.Value = value;
              }
            }
            /// <summary>
            /// RowMinOnly, RowMaxOnly, RowMinAndLow and RowMaxAndUpp are stored flags that the
            /// methods of this class do not read.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_RowMinOnly { // false
              get {
                if (_m_prop_RowMinOnly == null)
                  _CreateProperty(_fieldID_RowMinOnly, ref _m_prop_RowMinOnly);
                return _m_prop_RowMinOnly;
              }
              set {
                _m_prop_RowMinOnly = value;
              }
            }

            public static readonly System.Guid _fieldID_RowMinOnly = new System.Guid("a2890d1b-186a-427d-bbdd-650536afbe01");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool RowMinOnly { // false
              get {
                return _prop_RowMinOnly.Value;
              }
              set {
                _prop_RowMinOnly.Value = value;
              }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_RowMaxOnly { // false
              get {
                if (_m_prop_RowMaxOnly == null)
                  _CreateProperty(_fieldID_RowMaxOnly, ref _m_prop_RowMaxOnly);
                return _m_prop_RowMaxOnly;
              }
              set {
                _m_prop_RowMaxOnly = value;
              }
            }

            public static readonly System.Guid _fieldID_RowMaxOnly = new System.Guid("62fb3f75-9ec1-4693-80f4-81e406a53de8");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool RowMaxOnly { // false
              get {
                return _prop_RowMaxOnly.Value;
              }
              set {
                _prop_RowMaxOnly.Value = value;
              }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_RowMinAndLow { // false
              get {
                if (_m_prop_RowMinAndLow == null)
                  _CreateProperty(_fieldID_RowMinAndLow, ref _m_prop_RowMinAndLow);
                return _m_prop_RowMinAndLow;
              }
              set {
                _m_prop_RowMinAndLow = value;
              }
            }

            public static readonly System.Guid _fieldID_RowMinAndLow = new System.Guid("9983d74b-0a31-40a6-9737-f6230f82d865");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool RowMinAndLow { // false
              get {
                return _prop_RowMinAndLow.Value;
              }
              set {
                _prop_RowMinAndLow.Value = value;
              }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<bool> _prop_RowMaxAndUpp { // false
              get {
                if (_m_prop_RowMaxAndUpp == null)
                  _CreateProperty(_fieldID_RowMaxAndUpp, ref _m_prop_RowMaxAndUpp);
                return _m_prop_RowMaxAndUpp;
              }
              set {
                _m_prop_RowMaxAndUpp = value;
              }
            }

            public static readonly System.Guid _fieldID_RowMaxAndUpp = new System.Guid("a9bc28ea-0650-49ea-8492-849a16160c2c");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool RowMaxAndUpp { // false
              get {
                return _prop_RowMaxAndUpp.Value;
              }
              set {
                _prop_RowMaxAndUpp.Value = value;
              }
            }

            /// <summary>
            /// GradeFactor is not applied by the methods of this class; the graded results below
            /// are read as stored values.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public virtual IValueProperty<float> _prop_GradeFactor { // Normal
              get {
                if (_m_prop_GradeFactor == null)
                  _CreateProperty(_fieldID_GradeFactor, ref _m_prop_GradeFactor);
                return _m_prop_GradeFactor;
              }
              set {
                _m_prop_GradeFactor = value;
              }
            }

            public static readonly System.Guid _fieldID_GradeFactor = new System.Guid("90cd4904-f70d-4c64-a853-324baa9210cb");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float GradeFactor { // Normal
              get {
                return _prop_GradeFactor.Value;
              }
              set {
                _prop_GradeFactor.Value = value;
              }
            }

            /// <summary>
            /// minGradedResult is combined with minResult in _func_FPassed by taking the smaller of
            /// the two; for example, 9 and 12 give 9.
            /// </summary>
            public virtual IValueProperty<float> _prop_minGradedResult { // Normal
              get {
                if (_m_prop_minGradedResult == null)
                  _CreateProperty(_fieldID_minGradedResult, ref _m_prop_minGradedResult);
                return _m_prop_minGradedResult;
              }
              set {
                _m_prop_minGradedResult = value;
              }
            }

            public static readonly System.Guid _fieldID_minGradedResult = new System.Guid("7df64811-9edf-4c7b-ba43-a5d8b3294ece");
            public float minGradedResult { // Normal
              get {
                return _prop_minGradedResult.Value;
              }
              set {
                _prop_minGradedResult.Value = value;
              }
            }

            /// <summary>
            /// maxGradedResult is combined with maxResult by taking the larger of the two; for
            /// example, 48 and 52 give 52, so a graded maximum can make the upper check fail.
            /// </summary>
            public virtual IValueProperty<float> _prop_maxGradedResult { // Normal
              get {
                if (_m_prop_maxGradedResult == null)
                  _CreateProperty(_fieldID_maxGradedResult, ref _m_prop_maxGradedResult);
                return _m_prop_maxGradedResult;
              }
              set {
                _m_prop_maxGradedResult = value;
              }
            }

            public static readonly System.Guid _fieldID_maxGradedResult = new System.Guid("1f3e0883-38ea-4197-94cf-214d27c35ab8");
            public float maxGradedResult { // Normal
              get {
                return _prop_maxGradedResult.Value;
              }
              set {
                _prop_maxGradedResult.Value = value;
              }
            }

            /// <summary>
            /// InterimFactor is not read or written by the methods of this class.
            /// </summary>
            public virtual IValueProperty<float> _prop_InterimFactor { // Normal
              get {
                if (_m_prop_InterimFactor == null)
                  _CreateProperty(_fieldID_InterimFactor, ref _m_prop_InterimFactor);
                return _m_prop_InterimFactor;
              }
              set {
                _m_prop_InterimFactor = value;
              }
            }

            public static readonly System.Guid _fieldID_InterimFactor = new System.Guid("61126ab3-cb4a-497c-9ca2-a2b304b8a5d5");
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float InterimFactor { // Normal
              get {
                return _prop_InterimFactor.Value;
              }
              set {
                _prop_InterimFactor.Value = value;
              }
            }
  }
}
