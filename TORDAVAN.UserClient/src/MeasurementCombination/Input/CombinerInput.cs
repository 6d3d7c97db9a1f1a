/*
 * Stores the user-facing settings of a measurement combination as repository-backed properties and
 * converts them into the internal MeasurementCombination.CombinerInput that runs the combination.
 * ToInternalFormat resolves each stored ObjectID against the repository this object lives in. It
 * appends the measurement IDs one by one, then looks up or converts the formula, matching rule,
 * bounds rule and regulation source. Lookup and conversion failures surface as InputException.
 * Each stored field is a property created lazily on first access from its static field GUID.
 * Through IListOfObjects the object exposes the contents of its result measurement when that ID
 * resolves to a CombinerResult.
 */
using System.Collections.Generic;
using VELNENEX.Core;
using VELNENEX.Reports;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using Tools.Math.Ranges;

namespace TORDAVAN.UserClient.MeasurementCombination.Input
{

    public class CombinerInput : Object, IListOfObjects
    {
        new public const string _ClassIDString = "06734209-5c05-43d2-9977-b33a26b1550b";
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public CombinerInput(IComplexProperty parent)
            : base(parent)
        {
        }
        
        /// <summary>
        /// Builds a fresh internal input on each call; the caller says where results go, while all
        /// IDs are resolved in this object's own repository. Measurements must be appended before
        /// the formula is converted, because the formula conversion receives the number of
        /// measurements the internal input holds after the loop: with three appended IDs it is
        /// called with 3. A missing formula or matching rule throws InputException from the
        /// property getters below.
        /// </summary>
        public MeasurementCombination.CombinerInput ToInternalFormat(IObjectAccess targetRepository)
        {
            var internalInput = new MeasurementCombination.CombinerInput();
            internalInput.SourceRepository = SourceRepository;
            internalInput.TargetRepository = targetRepository;
            foreach (var externalMeasurementID in Measurements)
            {
                try
                {
                    // An ArgumentException from the append is rethrown as an InputException that
                    // names the ID and keeps the original as inner exception, so the first failing
                    // ID stops the whole conversion.
                    internalInput.AppendMeasurement(externalMeasurementID);
                }
                catch (System.ArgumentException e)
                {
                    throw new InputException(this, "Measurement not found: " + externalMeasurementID, e);
                }
            }
            var measurementCount = internalInput.Measurements.Count;
            internalInput.Formula = FormulaObject.ToInternalFormat(measurementCount);
            internalInput.MatchingRule = MatchingRuleObject.ToInternalFormat();
            internalInput.BoundsCombinationRule = BoundsCombinationRuleToInternalFormat();
            internalInput.Comment = Comment;
            internalInput.Name = base.Name;
            // Unlike the formula and matching rule, the regulation source is resolved without a
            // null check here, so whatever the lookup returns is stored as is.
            internalInput.RegulationSource = _Repository.tryGet<Program>(RegulationSource);
            internalInput.Original = this;
            return internalInput;
        }

        /// <summary>
        /// Alias for the repository this object belongs to; every stored ID is resolved through it,
        /// not through the target repository passed to ToInternalFormat.
        /// </summary>
        private IObjectAccess SourceRepository => _Repository;

        /// <summary>
        /// Converts the stored rule ID into the internal BoundsCombinationRule value; an
        /// ArgumentException from the conversion becomes an InputException carrying the original as
        /// inner exception.
        /// </summary>
        private BoundsCombinationRule BoundsCombinationRuleToInternalFormat()
        {
            try
            {
                return RangeBoundsCombinationType.Convert(BoundsCombinationRule);
            }
            catch (System.ArgumentException e)
            {
                throw new InputException(null, "Cannot read BoundsCombinationRule", e);
            }
        }

        /// <summary>
        /// Resolves the Formula ID to its Formula object on every read; a missing object throws
        /// InputException instead of yielding null, so ToInternalFormat never passes a null formula
        /// on.
        /// </summary>
        private Formula FormulaObject
        {
            get
            {
                var formulaID = Formula;
                var formula = SourceRepository.TryGet<Formula>(formulaID);
                if (formula == null)
                {
                    throw new InputException(this, "Formula object not found", null);
                }
                return formula;
            }
        }

        /// <summary>
        /// Same lookup as FormulaObject, applied to the MatchingRule ID, with the same
        /// InputException when nothing is found.
        /// </summary>
        private MatchingRule MatchingRuleObject
        {
            get
            {
                var matchingRuleID = MatchingRule;
                var matchingRule = SourceRepository.TryGet<MatchingRule>(matchingRuleID);
                if (matchingRule == null)
                {
                    throw new InputException(this, "MatchingRule object not found", null);
                }
                return matchingRule;
            }
        }
        
        public virtual bool IsContainerOfObjects => false;
        
        /// <summary>
        /// True only when ResultMeasurement holds a valid ID and that ID resolves to a
        /// CombinerResult in this object's repository; validity is checked first so no lookup is
        /// made with an invalid ID.
        /// </summary>
        public virtual bool ChildIsContainerOfObjects
        {
            get
            {
                if (!ResultMeasurement.IsValid())
                {
                    return false;
                }
                var newMeasurement = _Repository.TryGet<CombinedData.CombinerResult>(ResultMeasurement);
                return newMeasurement != null;
            }
        }

        /// <summary>
        /// Resolves the result measurement in the repository given by the caller, not in
        /// _Repository, and returns that result's contained objects rather than the result itself.
        /// A new list is returned every time; it is empty when the ID is invalid or does not
        /// resolve to a CombinerResult.
        /// </summary>
        public IEnumerable<Object> GetContainedObjects(IObjectAccess repository, bool searchRecursively)
        {
            var result = new List<Object>();
            if (!ResultMeasurement.IsValid())
            {
                return result;
            }
            var newMeasurementId = ResultMeasurement;
            var newMeasurement = repository.TryGet<CombinedData.CombinerResult>(newMeasurementId);
            if (newMeasurement != null)
            {
                result.AddRange(newMeasurement.GetContainedObjects(repository, searchRecursively));
            }
            return result;
        }
        
        /// <summary>
        /// Returns the same objects as GetContainedObjects, copied into a separate list.
        /// </summary>
        public virtual IEnumerable<Object> GetReportObjects(IObjectAccess repository, bool searchRecursively)
        {
            var result = new List<Object>();
            result.AddRange(GetContainedObjects(repository, searchRecursively));
            return result;
        }

        
        /// <summary>
        /// Every stored field below follows one pattern. A static GUID identifies the field. The
        /// _prop_ getter creates the property through _CreateProperty on first access and caches it
        /// in the backing field, and the _prop_ setter replaces the cached property object. The
        /// public wrapper then reads and writes through that property.
        /// </summary>
        public static readonly System.Guid _fieldID_Measurements = new System.Guid("77d2a289-66f2-4948-8d0c-28ae34ea9bb1");
        virtual public IContainerValueProperty<ObjectID> _prop_Measurements
        {
            get
            {
                if (_m_prop_Measurements == null)
                    _CreateProperty(_fieldID_Measurements, ref _m_prop_Measurements);

                return _m_prop_Measurements;
            }
            set => this._m_prop_Measurements = value;
        }
        private IContainerValueProperty<ObjectID> _m_prop_Measurements;

        /// <summary>
        /// Unlike the other wrappers, this exposes the container property itself rather than a
        /// value; ToInternalFormat enumerates it as the sequence of measurement IDs, and the setter
        /// replaces the whole property object.
        /// </summary>
        public IContainerValueProperty<ObjectID> Measurements
        {
            get => _prop_Measurements;
            set => _prop_Measurements = value;
        }

        public static readonly System.Guid _fieldID_Formula = new System.Guid("989dc53c-8323-4489-881c-bb1e42e819ab");
        virtual public IValueProperty<ObjectID> _prop_Formula
        {
            get
            {
                if (_m_prop_Formula == null)
                    _CreateProperty(_fieldID_Formula, ref _m_prop_Formula);

                return _m_prop_Formula;
            }
            set => this._m_prop_Formula = value;
        }
        private IValueProperty<ObjectID> _m_prop_Formula;

        /// <summary>
        /// Holds only the ID of the formula; FormulaObject turns it into the object.
        /// </summary>
        public ObjectID Formula
        {
            get => _prop_Formula.Value;
            set => _prop_Formula.Value = value;
        }

        public static readonly System.Guid _fieldID_MatchingRule = new System.Guid("b843b6dd-2b1f-48c0-8ad7-b4106677ef37");
        virtual public IValueProperty<ObjectID> _prop_MatchingRule
        {
            get
            {
                if (_m_prop_MatchingRule == null)
                    _CreateProperty(_fieldID_MatchingRule, ref _m_prop_MatchingRule);

                return _m_prop_MatchingRule;
            }
            set => this._m_prop_MatchingRule = value;
        }
        private IValueProperty<ObjectID> _m_prop_MatchingRule;

        public ObjectID MatchingRule
        {
            get => _prop_MatchingRule.Value;
            set => _prop_MatchingRule.Value = value;
        }

        public static readonly System.Guid _fieldID_BoundsCombinationRule = new System.Guid("fadc9b96-c8a9-45cf-a553-e854db446756");
        virtual public IValueProperty<ObjectID> _prop_BoundsCombinationRule
        {
            get
            {
                if (_m_prop_BoundsCombinationRule == null)
                    _CreateProperty(_fieldID_BoundsCombinationRule, ref _m_prop_BoundsCombinationRule);

                return _m_prop_BoundsCombinationRule;
            }
            set => this._m_prop_BoundsCombinationRule = value;
        }
        private IValueProperty<ObjectID> _m_prop_BoundsCombinationRule;
        
        public ObjectID BoundsCombinationRule
        {
            get => _prop_BoundsCombinationRule.Value;
            set => _prop_BoundsCombinationRule.Value = value;
        }
        
        public static readonly System.Guid _fieldID_ResultMeasurement = new System.Guid("af14d889-ea4b-43c8-b954-bec5170d4307");
        virtual public IValueProperty<ObjectID> _prop_ResultMeasurement
        {
            get
            {
                if (_m_prop_ResultMeasurement == null)
                    _CreateProperty(_fieldID_ResultMeasurement, ref _m_prop_ResultMeasurement);

                return _m_prop_ResultMeasurement;
            }
            set => this._m_prop_ResultMeasurement = value;
        }
        private IValueProperty<ObjectID> _m_prop_ResultMeasurement;

        /// <summary>
        /// ID of the CombinerResult that the IListOfObjects members resolve; an invalid ID makes
        /// them report no contents.
        /// </summary>
        public ObjectID ResultMeasurement
        {
            get => _prop_ResultMeasurement.Value;
            set => _prop_ResultMeasurement.Value = value;
        }

        public static readonly System.Guid _fieldID_Comment = new System.Guid("ab2e9d2c-1ab0-4d4d-9d1d-c14c187c5c4f");
        virtual public IValueProperty<string> _prop_Comment
        {
            get
            {
                if (_m_prop_Comment == null)
                    _CreateProperty(_fieldID_Comment, ref _m_prop_Comment);

                return _m_prop_Comment;
            }
            set => this._m_prop_Comment = value;
        }
        private IValueProperty<string> _m_prop_Comment;

        public string Comment
        {
            get => _prop_Comment.Value;
            set => _prop_Comment.Value = value;
        }

        public static readonly System.Guid _fieldID_RegulationSource = new System.Guid("2e80ab05-2620-4fca-a616-06735f84e4c0");
        virtual public IValueProperty<ObjectID> _prop_RegulationSource
        {
            get
            {
                if (_m_prop_RegulationSource == null)
                    _CreateProperty(_fieldID_RegulationSource, ref _m_prop_RegulationSource);

                return _m_prop_RegulationSource;
            }
            set => this._m_prop_RegulationSource = value;
        }
        private IValueProperty<ObjectID> _m_prop_RegulationSource;

        /// <summary>
        /// ID that ToInternalFormat resolves as a Program.
        /// </summary>
        public ObjectID RegulationSource
        {
            get => _prop_RegulationSource.Value;
            set => _prop_RegulationSource.Value = value;
        }
    }
}
