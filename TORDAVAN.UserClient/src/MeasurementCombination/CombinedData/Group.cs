/*
 * Models a group command in a combined measurement, carrying max and min group-result expressions
 * besides the results it inherits from MeasureCommand. Multiply and Combine each create a new
 * Group in the combination's target repository, copy this group's data and expressions into it,
 * and then scale or combine the results. Raw data is left alone, since a group reports none.
 * Combine refuses a partner that is not a Group or that ThrowIfIncombinable rejects. Matches pairs
 * groups only when NameHelper accepts the names under the rule and both expressions agree, and
 * logs the case where only the names match.
 */
using System;
using System.Reflection;
using log4net;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using VELNENEX.Core;
using VELNENEX.Core.Expression;
using Tools.Lighting.Quantities;

namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    public class Group : MeasureCommand
    {
        /// <summary>
        /// One logger for the type, found through reflection on the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "a452bc50-fd2b-48d8-b6c4-02c9c41c2960";
        /// <summary>
        /// Hides MeasureCommand's _ClassID, so Create receives the Group class ID and the copies it
        /// makes are Groups.
        /// </summary>
        public new static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Field IDs that key the two lazily created expression properties.
        /// </summary>
        public static readonly Guid _fieldID_MaxGroupResult = new Guid("faaca0a6-859c-45d6-ba50-35d13dc9ac0d");
        public static readonly Guid _fieldID_MinGroupResult = new Guid("af3b56c3-c4f2-4e79-b3c1-774d9f10fdb8");

        private IValueProperty<ExpressionValue<float>> _m_prop_MaxGroupResult;
        private IValueProperty<ExpressionValue<float>> _m_prop_MinGroupResult;

        public Group(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Reports no raw data, and the MultiplyData overrides below are likewise empty.
        /// </summary>
        public override bool HasRawData
        {
            get { return false; }
        }

        protected override void MultiplyData(float factor)
        {
            // Bisher ignorieren wir die bestehende Tatsache, dass auf Gruppen auch Einheiten
            // und OptBlocksize liegen können
        }

        protected override void MultiplyData(float factor, ResultUnit newUnit)
        {
            // Abzugeben auch hier ignorieren wir etwaige Transformationen einer Gruppe, 
            // wie z.B. Farbort auf CIE_Uprime_Vprime
        }

        protected override void MultiplyData(float factor, Length newDistance)
        {
            // genau, hier ist auch nichts zu tun
        }

        internal override MeasureCommand Multiply(float factor, CombinationContext context)
        {
            var result = context.Input.TargetRepository.Create<Group>(_ClassID);

            // Data and expressions are copied before MultiplyResults runs, so the scaling acts on
            // the copied results of the new group.
            result.CopyFrom(this);
            result.CopyGroupExpressions(this);
            result.MultiplyResults(factor);

            return result;
        }

        internal override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
        {
            // Both checks run before anything is created, so an incompatible partner throws
            // without adding a Group to the target repository.
            ThrowIfCombinationSourceIsNoGroup(other);
            ThrowIfIncombinable(other);

            var result = context.Input.TargetRepository.Create<Group>(_ClassID);

            // The combined group is a copy of this group with its expressions, and its results are
            // combined with the other group's by the operation.
            result.CopyFrom(this);
            result.CopyGroupExpressions(this);
            result.CombineResults(other, operation, true);

            return result;
        }

        /// <summary>
        /// Only the Expression member of each group result is assigned; no other members of those
        /// values are touched here.
        /// </summary>
        private void CopyGroupExpressions(Group source)
        {
            this.MaxGroupResult.Expression = source.MaxGroupResult.Expression;
            this.MinGroupResult.Expression = source.MinGroupResult.Expression;
        } 

        internal override bool Matches(MeasureCommand other, Matching.MatchingRule rule)
        {
            // Null arguments throw, whereas a partner that is not a Group simply does not match.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            var otherGroup = other as Group;
            if (otherGroup == null)
            {
                return false;
            }

            // Gruppen matchen nur, wenn sowohl die Namen als auch die Gruppen-Ausdrücke übereinstimmen
            bool namesMatch = Matching.NameHelper.Match(this, other, rule);
            // Both the Max and the Min expressions must agree; because of &&, Min is compared only
            // when Max already agrees.
            bool expressionsMatch = ExpressionHelper.Match(this.MaxGroupResult, otherGroup.MaxGroupResult)
                && ExpressionHelper.Match(this.MinGroupResult, otherGroup.MinGroupResult);

            if (namesMatch && !expressionsMatch)
            {
                // This log line shows why groups with equal names still stayed unmatched.
                Log.Info("Groups '" + Name + "' match by name, but have different expressions.");
            }

            return namesMatch && expressionsMatch;
        }

        private void ThrowIfCombinationSourceIsNoGroup(MeasureCommand other)
        {
            // A null other also throws here, because null is not a Group.
            if (!(other is Group))
            {
                throw new IncompatibleCommandsException(this, other,
                                                        "A Group can only be combined with another Group");
            }
        }
        /// <summary>
        /// Created on first access via _CreateProperty and then cached; MinGroupResult below
        /// follows the same pattern.
        /// </summary>
        public virtual IValueProperty<ExpressionValue<float>> _prop_MaxGroupResult
        {
            get
            {
                if (_m_prop_MaxGroupResult == null)
                {
                    _CreateProperty(_fieldID_MaxGroupResult, ref _m_prop_MaxGroupResult);
                }
                return _m_prop_MaxGroupResult;
            }
            set { _m_prop_MaxGroupResult = value; }
        }
        /// <summary>
        /// Access property [public] "MaxGroupResult".
        /// </summary>
        public ExpressionValue<float> MaxGroupResult
        {
            get { return _prop_MaxGroupResult.Value; }
            set { _prop_MaxGroupResult.Value = value; }
        }
        public virtual IValueProperty<ExpressionValue<float>> _prop_MinGroupResult
        {
            get
            {
                if (_m_prop_MinGroupResult == null)
                {
                    _CreateProperty(_fieldID_MinGroupResult, ref _m_prop_MinGroupResult);
                }
                return _m_prop_MinGroupResult;
            }
            set { _m_prop_MinGroupResult = value; }
        }
        /// <summary>
        /// Access property [public] "MinGroupResult".
        /// </summary>
        public ExpressionValue<float> MinGroupResult
        {
            get { return _prop_MinGroupResult.Value; }
            set { _prop_MinGroupResult.Value = value; }
        }
    }

}
