/*
 * Stores one measured result in a combination as lazily created repository properties: the result
 * unit, distance, raw and graded min/max with their positions, limits and flags, each keyed by a
 * fixed field GUID. GetPassedStateId rates these values against the limits and registers the
 * caller on every input it reads, so that the rating is recomputed when any input changes. Unit
 * and distance conversions keep results, positions and derived data consistent by rescaling
 * through MultiplyResults and the abstract MultiplyData overloads. Subclasses do the concrete
 * combining, and CombineResults first checks that both operands share a unit and distance.
 */
using log4net;
using MathNet.Spatial.Euclidean;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tools.Lighting.Quantities;
using Tools.Math;
using FloatInterval = Tools.Math.FloatInterval;

using TORDAVAN.UserClient.MeasurementCombination.Matching;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using Tools.Lighting;
using TORDAVAN.UserClient.Datatypes;
using System.Collections;
using VELNENEX.Core;
using VELNENEX.Reports;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common;

namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData;

public abstract class MeasureCommand : VELNENEX.Core.Object, Common.INameProvider, IListOfObjects
{
    /// <summary>
    /// Named after the declaring type, so the warnings from GetGroupMemberForFunc appear under
    /// MeasureCommand.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// _ClassIDString repeats this GUID as a compile-time constant, so the two must be kept
    /// identical.
    /// </summary>
    public static readonly ObjectID _ClassID = new("4770712b-e4ee-4571-8c4d-0a0d570b42ca");
    public const string _ClassIDString = "4770712b-e4ee-4571-8c4d-0a0d570b42ca";
    /// <summary>
    /// Each _fieldID_ GUID below identifies one stored value, and _CreateProperty uses it to create
    /// or bind that property.
    /// </summary>
    public static readonly Guid _fieldID_ResultUnit = new("be025bb3-58f8-4d2e-9564-22d172dda2f2");

    private IValueProperty<ObjectID> _m_prop_ResultUnit;

    /// <summary>
    /// Every _prop_ accessor in this class follows the same pattern: the property is created on
    /// first read and cached in its _m_prop_ field. A setter can swap in another property instance,
    /// and the plain wrapper then reads and writes through that instance.
    /// </summary>
    public virtual IValueProperty<ObjectID> _prop_ResultUnit
    {
        get
        {
            if (_m_prop_ResultUnit == null)
                _CreateProperty(_fieldID_ResultUnit, ref _m_prop_ResultUnit);
            return _m_prop_ResultUnit;
        }
        set { _m_prop_ResultUnit = value; }
    }
    /// <summary>
    /// Compared against UnitType.Lx and UnitType.Cd by IsInLux and IsInCandela, and reset to
    /// UnitType.None after a division in CombineResults.
    /// </summary>
    public ObjectID ResultUnit { get { return _prop_ResultUnit.Value; } set { _prop_ResultUnit.Value = value; } }
    /// <summary>
    /// Plain field, not backed by a repository property like the values around it, so it starts as
    /// false on each new instance.
    /// </summary>
    public bool LocalGradeFactorValid = false;

    public static readonly Guid _fieldID_Distance = new("6f87a6c5-34f8-4a52-8b17-c54e643d4328");

    private IValueProperty<float> _m_prop_Distance;

    public virtual IValueProperty<float> _prop_Distance
    {
        get
        {
            if (_m_prop_Distance == null)
                _CreateProperty(_fieldID_Distance, ref _m_prop_Distance);
            return _m_prop_Distance;
        }
        set { _m_prop_Distance = value; }
    }
    /// <summary>
    /// Held in meters, because DistanceAsPhysicalQuantity reads and writes it through
    /// Length.FromMeters and Length.Meters.
    /// </summary>
    public float Distance { get { return _prop_Distance.Value; } set { _prop_Distance.Value = value; } }

    public static readonly Guid _fieldID_MinResult = new("6fe54d59-a623-4222-95b5-22344304d598");

    private IValueProperty<float> _m_prop_MinResult;

    public virtual IValueProperty<float> _prop_MinResult
    {
        get
        {
            if (_m_prop_MinResult == null)
                _CreateProperty(_fieldID_MinResult, ref _m_prop_MinResult);
            return _m_prop_MinResult;
        }
        set { _m_prop_MinResult = value; }
    }
    /// <summary>
    /// MinResult and MaxResult together form ResultInterval, and PassedInputIsValid treats
    /// MinResult greater than MaxResult as an error.
    /// </summary>
    public float MinResult { get { return _prop_MinResult.Value; } set { _prop_MinResult.Value = value; } }

    public static readonly Guid _fieldID_MaxResult = new("85b2275b-a916-44b6-864a-124dbc119875");

    private IValueProperty<float> _m_prop_MaxResult;

    public virtual IValueProperty<float> _prop_MaxResult
    {
        get
        {
            if (_m_prop_MaxResult == null)
                _CreateProperty(_fieldID_MaxResult, ref _m_prop_MaxResult);
            return _m_prop_MaxResult;
        }
        set { _m_prop_MaxResult = value; }
    }
    public float MaxResult { get { return _prop_MaxResult.Value; } set { _prop_MaxResult.Value = value; } }

    public static readonly Guid _fieldID_PositionOfMinResult = new("955cfc46-31b8-47ea-9814-cd473dabb8cb");

    private IValueProperty<Position> _m_prop_PositionOfMinResult;

    public virtual IValueProperty<Position> _prop_PositionOfMinResult
    {
        get
        {
            if (_m_prop_PositionOfMinResult == null)
                _CreateProperty(_fieldID_PositionOfMinResult, ref _m_prop_PositionOfMinResult);
            return _m_prop_PositionOfMinResult;
        }
        set { _m_prop_PositionOfMinResult = value; }
    }
    /// <summary>
    /// Kept paired with MinResult: MultiplyResults swaps it with PositionOfMaxResult when a
    /// negative factor swaps the extrema.
    /// </summary>
    public Position PositionOfMinResult { get { return _prop_PositionOfMinResult.Value; } set { _prop_PositionOfMinResult.Value = value; } }

    public static readonly Guid _fieldID_PositionOfMaxResult = new("f1dbc655-3a8e-4364-9350-7e509fda1e05");

    private IValueProperty<Position> _m_prop_PositionOfMaxResult;

    public virtual IValueProperty<Position> _prop_PositionOfMaxResult
    {
        get
        {
            if (_m_prop_PositionOfMaxResult == null)
                _CreateProperty(_fieldID_PositionOfMaxResult, ref _m_prop_PositionOfMaxResult);
            return _m_prop_PositionOfMaxResult;
        }
        set { _m_prop_PositionOfMaxResult = value; }
    }
    public Position PositionOfMaxResult { get { return _prop_PositionOfMaxResult.Value; } set { _prop_PositionOfMaxResult.Value = value; } }

    public static readonly Guid _fieldID_MinGradedResult = new("d8b4b2c4-3e85-406f-ac8e-36931a234d5b");

    private IValueProperty<float> _m_prop_MinGradedResult;

    public virtual IValueProperty<float> _prop_MinGradedResult
    {
        get
        {
            if (_m_prop_MinGradedResult == null)
                _CreateProperty(_fieldID_MinGradedResult, ref _m_prop_MinGradedResult);
            return _m_prop_MinGradedResult;
        }
        set { _m_prop_MinGradedResult = value; }
    }
    /// <summary>
    /// Graded counterpart of MinResult, rated by the same limits and scaled by the same factors
    /// through GradedResultInterval.
    /// </summary>
    public float MinGradedResult { get { return _prop_MinGradedResult.Value; } set { _prop_MinGradedResult.Value = value; } }

    public static readonly Guid _fieldID_MaxGradedResult = new("5a903f31-e6db-421a-9bd1-3bdb3c33cd5c");

    private IValueProperty<float> _m_prop_MaxGradedResult;

    public virtual IValueProperty<float> _prop_MaxGradedResult
    {
        get
        {
            if (_m_prop_MaxGradedResult == null)
                _CreateProperty(_fieldID_MaxGradedResult, ref _m_prop_MaxGradedResult);
            return _m_prop_MaxGradedResult;
        }
        set { _m_prop_MaxGradedResult = value; }
    }
    public float MaxGradedResult { get { return _prop_MaxGradedResult.Value; } set { _prop_MaxGradedResult.Value = value; } }

    public static readonly Guid _fieldID_PositionOfMinGradedResult = new("c66efccf-d80c-46b8-8774-463c4d6e5e54");

    private IValueProperty<Position> _m_prop_PositionOfMinGradedResult;

    public virtual IValueProperty<Position> _prop_PositionOfMinGradedResult
    {
        get
        {
            if (_m_prop_PositionOfMinGradedResult == null)
                _CreateProperty(_fieldID_PositionOfMinGradedResult, ref _m_prop_PositionOfMinGradedResult);
            return _m_prop_PositionOfMinGradedResult;
        }
        set { _m_prop_PositionOfMinGradedResult = value; }
    }
    public Position PositionOfMinGradedResult { get { return _prop_PositionOfMinGradedResult.Value; } set { _prop_PositionOfMinGradedResult.Value = value; } }

    public static readonly Guid _fieldID_PositionOfMaxGradedResult = new("4e138a44-f67f-4bd6-9cd3-4306611877dc");

    private IValueProperty<Position> _m_prop_PositionOfMaxGradedResult;

    public virtual IValueProperty<Position> _prop_PositionOfMaxGradedResult
    {
        get
        {
            if (_m_prop_PositionOfMaxGradedResult == null)
                _CreateProperty(_fieldID_PositionOfMaxGradedResult, ref _m_prop_PositionOfMaxGradedResult);
            return _m_prop_PositionOfMaxGradedResult;
        }
        set { _m_prop_PositionOfMaxGradedResult = value; }
    }
    public Position PositionOfMaxGradedResult { get { return _prop_PositionOfMaxGradedResult.Value; } set { _prop_PositionOfMaxGradedResult.Value = value; } }

    public static readonly Guid _fieldID_HadSufficientRawData = new("5aead60a-af63-46f0-ad3e-f7323dd1c7cb");

    private IValueProperty<bool> _m_prop_HadSufficientRawData;

    public virtual IValueProperty<bool> _prop_HadSufficientRawData
    {
        get
        {
            if (_m_prop_HadSufficientRawData == null)
                _CreateProperty(_fieldID_HadSufficientRawData, ref _m_prop_HadSufficientRawData);
            return _m_prop_HadSufficientRawData;
        }
        set { _m_prop_HadSufficientRawData = value; }
    }
    /// <summary>
    /// Decides how MinResults and MaxResults treat the extrema: as exact points when true, or as
    /// lying anywhere in the full min..max span when false.
    /// </summary>
    public bool HadSufficientRawData { get { return _prop_HadSufficientRawData.Value; } set { _prop_HadSufficientRawData.Value = value; } }

    public static readonly Guid _fieldID_LowerLimit = new("e60ec3d7-4302-4518-b487-ca116f6730cb");

    private IValueProperty<float> _m_prop_LowerLimit;

    public virtual IValueProperty<float> _prop_LowerLimit
    {
        get
        {
            if (_m_prop_LowerLimit == null)
                _CreateProperty(_fieldID_LowerLimit, ref _m_prop_LowerLimit);
            return _m_prop_LowerLimit;
        }
        set { _m_prop_LowerLimit = value; }
    }
    /// <summary>
    /// A value of zero or less leaves this side of ValidRange unbounded, and so do both limits for
    /// UpperLimit below.
    /// </summary>
    public float LowerLimit { get { return _prop_LowerLimit.Value; } set { _prop_LowerLimit.Value = value; } }

    public static readonly Guid _fieldID_UpperLimit = new("d73aa375-aa9b-4a3e-8342-bdf0eec85e49");

    private IValueProperty<float> _m_prop_UpperLimit;

    public virtual IValueProperty<float> _prop_UpperLimit
    {
        get
        {
            if (_m_prop_UpperLimit == null)
                _CreateProperty(_fieldID_UpperLimit, ref _m_prop_UpperLimit);
            return _m_prop_UpperLimit;
        }
        set { _m_prop_UpperLimit = value; }
    }
    public float UpperLimit { get { return _prop_UpperLimit.Value; } set { _prop_UpperLimit.Value = value; } }

    public static readonly Guid _fieldID_BothLimitsReferToMin = new("f3e3d259-86ea-470e-b1e1-41f27c3f92bf");

    private IValueProperty<bool> _m_prop_BothLimitsReferToMin;

    public virtual IValueProperty<bool> _prop_BothLimitsReferToMin
    {
        get
        {
            if (_m_prop_BothLimitsReferToMin == null)
                _CreateProperty(_fieldID_BothLimitsReferToMin, ref _m_prop_BothLimitsReferToMin);
            return _m_prop_BothLimitsReferToMin;
        }
        set { _m_prop_BothLimitsReferToMin = value; }
    }
    /// <summary>
    /// When exactly one of the two flags is set, the limits are applied only to that extremum, and
    /// the other extremum is treated as always within range.
    /// </summary>
    public bool BothLimitsReferToMin { get { return _prop_BothLimitsReferToMin.Value; } set { _prop_BothLimitsReferToMin.Value = value; } }

    public static readonly Guid _fieldID_BothLimitsReferToMax = new("ee96767d-24fb-4d49-8963-50f703d55a90");

    private IValueProperty<bool> _m_prop_BothLimitsReferToMax;

    public virtual IValueProperty<bool> _prop_BothLimitsReferToMax
    {
        get
        {
            if (_m_prop_BothLimitsReferToMax == null)
                _CreateProperty(_fieldID_BothLimitsReferToMax, ref _m_prop_BothLimitsReferToMax);
            return _m_prop_BothLimitsReferToMax;
        }
        set { _m_prop_BothLimitsReferToMax = value; }
    }
    public bool BothLimitsReferToMax { get { return _prop_BothLimitsReferToMax.Value; } set { _prop_BothLimitsReferToMax.Value = value; } }

    public static readonly Guid _fieldID_Passed = new("cfdc56cc-9d46-4458-8396-f46a7d42c6d4");

    private IValueProperty<ObjectID> _m_prop_Passed;

    public virtual IValueProperty<ObjectID> _prop_Passed
    {
        get
        {
            if (_m_prop_Passed == null)
                _CreateProperty(_fieldID_Passed, ref _m_prop_Passed);
            return _m_prop_Passed;
        }
        set { _m_prop_Passed = value; }
    }
    /// <summary>
    /// Stored as an ObjectID and read or written only through this wrapper.
    /// </summary>
    public ObjectID Passed { get { return _prop_Passed.Value; } set { _prop_Passed.Value = value; } }

    public static readonly Guid _fieldID_GradeFactor = new("d64fe95d-18bc-4080-8ad2-3420c6545882");

    private IValueProperty<float> _m_prop_GradeFactor;

    public virtual IValueProperty<float> _prop_GradeFactor
    {
        get
        {
            if (_m_prop_GradeFactor == null)
                _CreateProperty(_fieldID_GradeFactor, ref _m_prop_GradeFactor);
            return _m_prop_GradeFactor;
        }
        set { _m_prop_GradeFactor = value; }
    }
    public float GradeFactor { get { return _prop_GradeFactor.Value; } set { _prop_GradeFactor.Value = value; } }

    /// <summary>
    /// Plain field with a default factor of 1, not stored through a repository property.
    /// </summary>
    public float LocalGradeFactor = 1.0f;

    /// <summary>
    /// Explicit implementation that exposes the inherited object name to INameProvider consumers.
    /// </summary>
    string Common.INameProvider.Name => Name;

    public MeasureCommand(IComplexProperty parent)
        : base(parent) { }

    /// <summary>
    /// Returns the Name of the nearest CombinerResult ancestor, or null when no ancestor of that
    /// type exists.
    /// </summary>
    public string GetMeasurementName()
    {
        return _FindParent<CombinerResult>()?.Name;
    }

    /// <summary>
    /// Resolves the rating id from GetPassedStateId to its PassedState object in the repository,
    /// passing on whatever tryGet returns for that id.
    /// </summary>
    public PassedState _func_AdheresToLimits(IDependenceTarget target)
    {
        ObjectID passedStateId = GetPassedStateId(target);
        PassedState passedState = _Repository.tryGet<PassedState>(passedStateId);

        return passedState;
    }

    /// <summary>
    /// The order of checks matters: missing limits take priority over input errors, and input
    /// errors take priority over any range test. Example with ValidRange (10, unbounded) and too
    /// little raw data: MinResult 8 and MaxResult 12 give the span 8..12. That span is neither
    /// inside the range nor disjoint from it, so the result is MaybeOK.
    /// </summary>
    private ObjectID GetPassedStateId(IDependenceTarget target)
    {
        // Registers the target on every input the rating reads, so a change to any limit, result
        // or flag re-evaluates it. The property getters create the properties not yet used.
        _prop_LowerLimit.AddTarget(target);
        _prop_MinResult.AddTarget(target);
        _prop_MinGradedResult.AddTarget(target);

        _prop_UpperLimit.AddTarget(target);
        _prop_MaxResult.AddTarget(target);
        _prop_MaxGradedResult.AddTarget(target);

        _prop_BothLimitsReferToMin.AddTarget(target);
        _prop_BothLimitsReferToMax.AddTarget(target);

        _prop_HadSufficientRawData.AddTarget(target);

        // Both limits are zero or less, so there is nothing to test against.
        if (ValidRange.IsAll)
            return PassedState.NoLimits;

        // Catches limits that leave an empty range and extrema stored in the wrong order before
        // any interval comparison runs.
        if (!PassedInputIsValid())
            return PassedState.Error;

        // OK requires every candidate interval to lie wholly inside its range, so an uncertain
        // span counts only when all of its possible values pass.
        bool allMinimaAreInValidRange = MinResults.All(min => ValidMinRange.IsSupersetOf(min));
        bool allMaximaAreInValidRange = MaxResults.All(max => ValidMaxRange.IsSupersetOf(max));
        if (allMinimaAreInValidRange && allMaximaAreInValidRange)
            return PassedState.OK;

        // NotOK is reached only if some interval has no overlap with its range, so every possible
        // value in it fails; partial overlap falls through to MaybeOK.
        bool anyMinimumIsOutsideValidRange = MinResults.Any(min => ValidMinRange.AreDisjoint(min));
        bool anyMaximumIsOutsideValidRange = MaxResults.Any(max => ValidMaxRange.AreDisjoint(max));
        if (anyMinimumIsOutsideValidRange || anyMaximumIsOutsideValidRange)
            return PassedState.NotOK;

        return PassedState.MaybeOK;
    }

    private bool PassedInputIsValid()
    {
        // Only an empty range counts as invalid here. A range that is unbounded on one side still
        // passes, and one unbounded on both sides was already handled as NoLimits.
        bool rangeIsValid = !ValidRange.IsEmpty;
        bool resultsAreOrdered = MinResult <= MaxResult;
        bool gradedResultsAreOrdered = MinGradedResult <= MaxGradedResult;
        return rangeIsValid && resultsAreOrdered && gradedResultsAreOrdered;
    }

    public FloatInterval ValidRange
    {
        get
        {
            // A non-positive limit becomes a null bound, so a LowerLimit of 0 with an UpperLimit
            // of 50 gives a range bounded only from above by 50.
            float? leftBound = LowerLimit > 0 ? LowerLimit : null;
            float? rightBound = UpperLimit > 0 ? UpperLimit : null;
            return new FloatInterval(leftBound, rightBound);
        }
    }

    public FloatInterval ValidMinRange
    {
        get
        {
            // If both flags are false or both are true, the whole ValidRange applies to the minima
            // as well as the maxima.
            if (BothLimitsReferToMin == BothLimitsReferToMax)
                // Meaningless, only one reference point is possible
                return ValidRange;

            // Only BothLimitsReferToMin is set, so the limits constrain the minima and
            // ValidMaxRange returns All for the maxima.
            if (BothLimitsReferToMin)
                return ValidRange;

            // Minima are unlimited below, so the minimum will always be in the range
            return FloatInterval.All;
        }
    }

    public FloatInterval ValidMaxRange
    {
        get
        {
            // This mirrors ValidMinRange: when the flags agree, ValidRange applies to both
            // extrema.
            if (BothLimitsReferToMin == BothLimitsReferToMax)
                // Meaningless, only one reference point is possible
                return ValidRange;

            // Only BothLimitsReferToMax is set, so the limits constrain the maxima and
            // ValidMinRange returns All for the minima.
            if (BothLimitsReferToMax)
                return ValidRange;

            // Maxima are unlimited above, so the maximum will always be in the range
            return FloatInterval.All;
        }
    }

    /// <summary>
    /// Always yields two intervals, one for the raw minimum and one for the graded minimum, so the
    /// rating tests both.
    /// </summary>
    public IEnumerable<FloatInterval> MinResults
    {
        get
        {
            if (HadSufficientRawData)
            {
                yield return FloatInterval.FromValue(MinResult);
                yield return FloatInterval.FromValue(MinGradedResult);
            }
            else
            {
                yield return FloatInterval.FromBounds(MinResult, MaxResult, boundsAreInclusive: true);
                yield return FloatInterval.FromBounds(MinGradedResult, MaxGradedResult, boundsAreInclusive: true);
            }
        }
    }

    /// <summary>
    /// Mirrors MinResults. In the uncertain case it yields the same two spans, because the true
    /// maximum is just as uncertain within them.
    /// </summary>
    public IEnumerable<FloatInterval> MaxResults
    {
        get
        {
            if (HadSufficientRawData)
            {
                yield return FloatInterval.FromValue(MaxResult);
                yield return FloatInterval.FromValue(MaxGradedResult);
            }
            else
            {
                yield return FloatInterval.FromBounds(MinResult, MaxResult, boundsAreInclusive: true);
                yield return FloatInterval.FromBounds(MinGradedResult, MaxGradedResult, boundsAreInclusive: true);
            }
        }
    }

    /// <summary>
    /// Looks up a member of the same group by name and returns its MaxResult, or 0 when no
    /// MeasureCommand of that name is found. A warning is logged in that case, and 0 cannot be told
    /// apart from a real zero result.
    /// </summary>
    public float _func_MRmax(IDependenceTarget target, string name)
    {
        var command = GetGroupMemberForFunc(target, name);

        if (command is not MeasureCommand measureCommand)
            return 0;

        return measureCommand.MaxResult;
    }

    /// <summary>
    /// Same lookup as _func_MRmax, but returns the member's MinResult, again with 0 as the fallback
    /// value.
    /// </summary>
    public float _func_MRmin(IDependenceTarget target, string name)
    {
        var command = GetGroupMemberForFunc(target, name);

        if (command is not MeasureCommand measureCommand)
            return 0;

        return measureCommand.MinResult;
    }

    /// <summary>
    /// funcName is filled in by the compiler with the calling member's name, so the warning shows
    /// which _func_ failed the lookup.
    /// </summary>
    private MeasureCommand GetGroupMemberForFunc(IDependenceTarget target, string name, [System.Runtime.CompilerServices.CallerMemberName] string funcName = "???")
    {
        // The as-cast turns a missing member and a member of another type into the same null
        // result.
        MeasureCommand command = _GroupMember(target, name) as MeasureCommand;

        if (command == null)
            Log.Warn($"{funcName}: No command '{name}' in group of '{Name}' ({ObjectID}).");

        return command;
    }

    /// <summary>
    /// Reading it builds the inclusive interval MinResult..MaxResult. The setter rejects any
    /// interval open on either side, because both stored values need a finite bound.
    /// </summary>
    public FloatInterval ResultInterval
    {
        get => FloatInterval.FromBounds(MinResult, MaxResult, boundsAreInclusive: true);
        set
        {
            if (!value.IsBounded)
                throw new ArgumentException("Interval must be bounded");

            MinResult = value.LeftBound.Value;
            MaxResult = value.RightBound.Value;
        }
    }

    /// <summary>
    /// Graded counterpart of ResultInterval, with the same bounded-only rule on assignment.
    /// </summary>
    public FloatInterval GradedResultInterval
    {
        get => FloatInterval.FromBounds(MinGradedResult, MaxGradedResult, boundsAreInclusive: true);
        set
        {
            if (!value.IsBounded)
                throw new ArgumentException("Interval must be bounded");

            MinGradedResult = value.LeftBound.Value;
            MaxGradedResult = value.RightBound.Value;
        }
    }

    /// <summary>
    /// These unit checks gate every conversion below: any unit other than lux or candela makes the
    /// conversions throw and the equalize helpers refuse.
    /// </summary>
    public bool IsInLux => ResultUnit == UnitType.Lx;
    public bool IsInCandela => ResultUnit == UnitType.Cd;
    public bool IsInLuxOrCandela => IsInLux || IsInCandela;

    /// <summary>
    /// Wraps Distance as a Length in meters. The setter narrows the double meter value to float.
    /// </summary>
    public Length DistanceAsPhysicalQuantity
    {
        get => Length.FromMeters(Distance);
        set => Distance = (float)value.Meters;
    }

    /// <summary>
    /// Brings two commands to a common unit by converting both to candela. With one command in lux
    /// and one in candela, only the lux one changes, because ConvertToCandela returns at once for
    /// candela.
    /// </summary>
    public static bool TryEqualizeResultUnit(MeasureCommand command1, MeasureCommand command2)
    {
        if (!CanEqualizeResultUnit(command1, command2))
            return false;

        command1.ConvertToCandela();
        command2.ConvertToCandela();
        return true;
    }

    private static bool CanEqualizeResultUnit(MeasureCommand command1, MeasureCommand command2)
    {
        // Equal units need no conversion, so false here means nothing was done, not that
        // equalizing failed.
        if (command1.ResultUnit == command2.ResultUnit)
            return false;

        return command1.IsInLuxOrCandela && command2.IsInLuxOrCandela;
    }

    /// <summary>
    /// Moves both commands to the larger of their two distances. For example, 10 m and 25 m both
    /// become 25 m, so only the 10 m command is rescaled.
    /// </summary>
    public static bool TryEqualizeDistance(MeasureCommand command1, MeasureCommand command2)
    {
        if (!CanEqualizeDistance(command1, command2))
            return false;

        float maxDistance = Math.Max(command1.Distance, command2.Distance);
        Length maxLength = Length.FromMeters(maxDistance);

        command1.ChangeDistance(maxLength);
        command2.ChangeDistance(maxLength);

        return true;
    }

    private static bool CanEqualizeDistance(MeasureCommand command1, MeasureCommand command2)
    {
        float distance1 = command1.Distance;
        float distance2 = command2.Distance;

        // Distances within the relative tolerance are treated as equal. The same tolerance is used
        // in ThrowIfIncombinable, so equalized commands pass that check.
        bool alreadyEqual = RelativeFloatComparer.AreSimilar(distance1, distance2, relativeErrorTolerance: 0.001f);
        if (alreadyEqual)
            return false;

        // Only lux and candela results can be rescaled by ChangeDistance, so any other unit
        // refuses equalizing instead of throwing later.
        return command1.IsInLuxOrCandela && command2.IsInLuxOrCandela;
    }

    /// <summary>
    /// The lux-to-candela factor depends on the current distance, so Distance must be set before
    /// calling this. Results and data are scaled before ResultUnit is switched to candela.
    /// </summary>
    public void ConvertToCandela()
    {
        if (IsInCandela)
            return;

        if (IsInLux)
        {
            var factor = (float)Illuminance.LuxToCandelaFactor(DistanceAsPhysicalQuantity);
            MultiplyResults(factor);
            MultiplyData( factor, TORDAVAN.General.Result.ResultUnit.Cd );
            ResultUnit = UnitType.Cd;
            return;
        }

        // Any unit other than lux or candela cannot be converted, so the method throws instead of
        // leaving the values unchanged.
        throw new InvalidOperationException("Unsupported unit");
    }

    /// <summary>
    /// The reverse of ConvertToCandela, using the candela-to-lux factor for the current distance
    /// and updating ResultUnit last.
    /// </summary>
    public void ConvertToLux()
    {
        if (IsInLux)
            return;

        if (IsInCandela)
        {
            var factor = (float)LuminousIntensity.CandelaToLuxFactor(DistanceAsPhysicalQuantity);
            MultiplyResults(factor);
            MultiplyData( factor, TORDAVAN.General.Result.ResultUnit.Lx );
            ResultUnit = UnitType.Lx;
            return;
        }

        throw new InvalidOperationException("Unsupported unit");
    }

    /// <summary>
    /// Does nothing when the new length equals the current one, so repeated calls with the same
    /// value are harmless.
    /// </summary>
    public void ChangeDistance(Length newDistance)
    {
        if (DistanceAsPhysicalQuantity.Equals(newDistance))
            return;

        if (IsInCandela)
        {
            // Candela values do not change with distance, so only the stored distance changes. The
            // data is passed a factor of 1 together with the new distance.
            DistanceAsPhysicalQuantity = newDistance;
            MultiplyData( 1.0f, newDistance );
            return;
        }

        if (IsInLux)
        {
            // This check exists only on the lux branch. It guards the conversion factor, which is
            // computed from the new distance.
            if (newDistance.Meters <= 0)
                throw new InvalidOperationException($"Invalid new distance: {newDistance}");

            // The factor is computed from the old distance before DistanceAsPhysicalQuantity is
            // overwritten below. Swapping these steps would compute the factor from the new
            // distance on both sides.
            var factor = (float)Illuminance.DistanceConversionFactor(DistanceAsPhysicalQuantity, newDistance);
            MultiplyResults(factor);
            MultiplyData( factor, newDistance );
            DistanceAsPhysicalQuantity = newDistance;
            return;
        }

        throw new InvalidOperationException("Unsupported unit");
    }

    /// <summary>
    /// Scales the raw and graded intervals by the same factor. For example, [2, 5] times -1 gives
    /// [-5, -2], where the old maximum position now belongs to the minimum, so the positions are
    /// swapped.
    /// </summary>
    internal void MultiplyResults(float factor)
    {
        ResultInterval *= factor;
        GradedResultInterval *= factor;

        if (factor < 0)
            SwapPositionOfExtrema();
    }

    public void SwapPositionOfExtrema()
    {
        // Both tuples are read before any Set call, because the first Set overwrites the value
        // that the second one needs.
        var tempMinRaw = PositionOfMinResult.ToTuple();
        var tempMaxRaw = PositionOfMaxResult.ToTuple();
        PositionOfMinResult.Set(tempMaxRaw, false);
        PositionOfMaxResult.Set(tempMinRaw, false);

        var tempMinGraded = PositionOfMinGradedResult.ToTuple();
        var tempMaxGraded = PositionOfMaxGradedResult.ToTuple();
        PositionOfMinGradedResult.Set(tempMaxGraded, false);
        PositionOfMaxGradedResult.Set(tempMinGraded, false);
    }

    /// <summary>
    /// Clears all four positions. CombineResults calls this by default because combined extrema no
    /// longer belong to one measured point.
    /// </summary>
    public void RemovePositionOfExtrema()
    {
        PositionOfMinResult.Clear();
        PositionOfMaxResult.Clear();

        PositionOfMinGradedResult.Clear();
        PositionOfMaxGradedResult.Clear();
    }

    /// <summary>
    /// Copies only the four positions and leaves the values, unit and distance unchanged.
    /// </summary>
    public void CopyPositionsOfExtremaFrom(MeasureCommand source)
    {
        PositionOfMinResult.Set(source.PositionOfMinResult);
        PositionOfMaxResult.Set(source.PositionOfMaxResult);

        PositionOfMinGradedResult.Set(source.PositionOfMinGradedResult);
        PositionOfMaxGradedResult.Set(source.PositionOfMaxGradedResult);
    }

    /// <summary>
    /// Copies the unit, distance, both result pairs with their positions, the raw-data flag and the
    /// name. It does not copy the limits, the limit flags, Passed, GradeFactor or the local grade
    /// fields.
    /// </summary>
    public void CopyFrom(MeasureCommand source)
    {
        ResultUnit = source.ResultUnit;
        Distance = source.Distance;

        MinResult = source.MinResult;
        MaxResult = source.MaxResult;

        PositionOfMinResult.Set(source.PositionOfMinResult);
        PositionOfMaxResult.Set(source.PositionOfMaxResult);

        MinGradedResult = source.MinGradedResult;
        MaxGradedResult = source.MaxGradedResult;

        PositionOfMinGradedResult.Set(source.PositionOfMinGradedResult);
        PositionOfMaxGradedResult.Set(source.PositionOfMaxGradedResult);

        HadSufficientRawData = source.HadSufficientRawData;

        Name = source.Name;
    }

    /// <summary>
    /// Builds each position from the source's separate horizontal and vertical values. The same two
    /// positions are used for the raw and graded extrema, and HadSufficientRawData is set to true.
    /// </summary>
    public void CopyFrom(TORDAVAN.UserClient.Commands.MeasureCommand source)
    {
        Tuple<float, float> minPosition = Tuple.Create(source.minHPosition, source.minVPosition);
        Tuple<float, float> maxPosition = Tuple.Create(source.maxHPosition, source.maxVPosition);

        // This check runs before any assignment, so an unsupported position unit throws and leaves
        // this object unchanged.
        if (source.PositionUnit != UnitDegPerc.unitDeg)
            throw new CombinationException("Conversion source has an unsupported PositionUnit: " + source.PositionUnit);

        ResultUnit = source.ResultUnit;
        Distance = source.Distance;

        MinResult = source.minResult;
        MaxResult = source.maxResult;

        PositionOfMinResult.Set(minPosition);
        PositionOfMaxResult.Set(maxPosition);

        MinGradedResult = source.minGradedResult;
        MaxGradedResult = source.maxGradedResult;

        PositionOfMinGradedResult.Set(minPosition);
        PositionOfMaxGradedResult.Set(maxPosition);

        HadSufficientRawData = true;

        Name = source.Name;
    }

    /// <summary>
    /// Subclasses implement the three MultiplyData overloads to rescale their underlying data. Each
    /// conversion calls them right after MultiplyResults, passing the new unit or distance where
    /// one changes.
    /// </summary>
    public abstract bool HasRawData { get; }

    protected abstract void MultiplyData(float factor);
    protected abstract void MultiplyData(float factor, ResultUnit newUnit);
    protected abstract void MultiplyData(float factor, Length newDistance);


    /// <summary>
    /// Multiply, Combine and Matches are implemented by subclasses. Add, Subtract and Divide below
    /// pass only the operation to Combine.
    /// </summary>
    internal abstract MeasureCommand Multiply(float factor, CombinationContext context);

    /// <summary>
    /// Checks compatibility before anything changes, so an incompatible operand leaves this command
    /// untouched. A division by zero is rethrown as DivisionByZeroInResultIntervalException with
    /// both operands attached.
    /// </summary>
    protected internal void CombineResults(MeasureCommand other, BinaryOperation operation, bool removePositionsOfExtrema = true)
    {
        ThrowIfIncombinable(other);

        var operationHandler = ResultIntervalOperations.Get(operation);

        try
        {
            // The raw interval is assigned before the graded one. If the graded operation throws,
            // the raw result has already changed.
            ResultInterval = operationHandler(ResultInterval, other.ResultInterval);
            GradedResultInterval = operationHandler(GradedResultInterval, other.GradedResultInterval);
        }
        catch (DivideByZeroException e)
        {
            throw new DivisionByZeroInResultIntervalException(this, other, e);
        }

        // A quotient of two values in the same unit has no unit, so the result unit is cleared.
        if (operation == BinaryOperation.Division)
            ResultUnit = UnitType.None;

        if (removePositionsOfExtrema)
            RemovePositionOfExtrema();
    }

    internal abstract MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context);

    internal MeasureCommand Add(MeasureCommand other, CombinationContext context)
    {
        return Combine(BinaryOperation.Addition, other, context);
    }

    internal MeasureCommand Subtract(MeasureCommand other, CombinationContext context)
    {
        return Combine(BinaryOperation.Subtraction, other, context);
    }

    internal MeasureCommand Divide(MeasureCommand other, CombinationContext context)
    {
        return Combine(BinaryOperation.Division, other, context);
    }

    internal abstract bool Matches(MeasureCommand other, MatchingRule rule);

    /// <summary>
    /// Virtual, so subclasses can add their own requirements. The base class requires an identical
    /// ResultUnit and a distance within 0.001 relative tolerance.
    /// </summary>
    protected internal virtual void ThrowIfIncombinable(MeasureCommand other)
    {
        if (ResultUnit != other.ResultUnit)
            throw new IncompatibleCommandsException(this, other, "ResultUnits are not equal");

        bool distanceAreEqual = RelativeFloatComparer.AreSimilar(Distance, other.Distance, relativeErrorTolerance: 0.001f);
        if (!distanceAreEqual)
            throw new IncompatibleCommandsException(this, other, "Distances are not equal");
    }

    /// <summary>
    /// As an IListOfObjects this command holds no contained or report objects. Both enumerations
    /// return empty unless a subclass overrides them.
    /// </summary>
    public virtual bool IsContainerOfObjects => false;
    public virtual bool ChildIsContainerOfObjects => false;
    public virtual IEnumerable<VELNENEX.Core.Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively)
    {
        yield break;
    }

    public virtual IEnumerable<VELNENEX.Core.Object> GetReportObjects(IObjectAccess repository, bool searchRecursively)
    {
        yield break;
    }
}
