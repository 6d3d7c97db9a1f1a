/*
 * Holds the five settings of a matching rule as stored properties and converts them into the
 * matcher's Matching.MatchingRule. Each setting has a fixed GUID key, a virtual accessor that
 * fetches its IValueProperty on first read, and a public property that reads and writes that
 * property's Value. The three rule settings are ObjectIDs and the two flags are bools.
 * ToInternalFormat reads all five through these accessors, so calling it calls _CreateProperty for
 * any setting not yet accessed.
 */
using VELNENEX.Core;
using TORDAVAN.UserClient.Datatypes;

namespace TORDAVAN.UserClient.MeasurementCombination.Input
{
    /// <summary>
    /// Stored matching rule of a combination; <see cref="ToInternalFormat"/> gives the
    /// <see cref="Matching.MatchingRule"/> the matcher works with.
    /// </summary>
    public class MatchingRule : Object
    {
        /// <summary>
        /// Hides the base class's _ClassIDString with this type's own ID. _ClassID below is built
        /// from it, so the two always agree.
        /// </summary>
        new public const string _ClassIDString = "66de3665-0759-4945-b6ee-7b217d7b9567";
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public MatchingRule(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Throws ArgumentException for a rule ID that is not one of the rule types.
        /// </summary>
        public Matching.MatchingRule ToInternalFormat()
        {
            // A new rule is built on each call, so changing the returned object does not write
            // back to this one.
            var rule = new Matching.MatchingRule();
            // The conversions run in the order point, scan, grid. An unknown ID in any of them
            // throws before the flags are copied, and no rule is returned.
            rule.PointMatchingRule = PointMatchingRuleType.Convert(PointMatchingRule);
            rule.ScanMatchingRule = RangeMatchingRuleType.Convert(ScanMatchingRule);
            rule.GridMatchingRule = RangeMatchingRuleType.Convert(GridMatchingRule);
            // The flags are copied as they are and need no conversion.
            rule.AreaIsMaximum = AreaIsMaximum;
            rule.ZoneIsArea = ZoneIsArea;
            return rule;
        }

        /// <summary>
        /// Fixed key that _CreateProperty receives for this setting. The other four settings follow
        /// the same pattern, each with its own key.
        /// </summary>
        public static readonly System.Guid _fieldID_PointMatchingRule = new System.Guid("dcdc5050-69ef-4d52-b140-85f6b5c07c4e");
        virtual public IValueProperty<ObjectID> _prop_PointMatchingRule
        {
            get
            {
                // The property is fetched on the first read only: _CreateProperty fills the field
                // through the ref argument, and later reads return the cached instance.
                if (_m_prop_PointMatchingRule == null)
                    _CreateProperty(_fieldID_PointMatchingRule, ref _m_prop_PointMatchingRule);

                return _m_prop_PointMatchingRule;
            }
            // Setting replaces the backing property without calling _CreateProperty, so assigning
            // null here makes the next read call _CreateProperty again.
            set => this._m_prop_PointMatchingRule = value;
        }
        private IValueProperty<ObjectID> _m_prop_PointMatchingRule;

        /// <summary>
        /// Reads and writes both go through _prop_PointMatchingRule, so the first use of either one
        /// also sets up the property.
        /// </summary>
        public ObjectID PointMatchingRule
        {
            get => _prop_PointMatchingRule.Value;
            set => _prop_PointMatchingRule.Value = value;
        }

        public static readonly System.Guid _fieldID_ScanMatchingRule = new System.Guid("c6c107bb-cb2a-400c-a4dd-fcf9a77cccee");
        virtual public IValueProperty<ObjectID> _prop_ScanMatchingRule
        {
            get
            {
                if (_m_prop_ScanMatchingRule == null)
                    _CreateProperty(_fieldID_ScanMatchingRule, ref _m_prop_ScanMatchingRule);

                return _m_prop_ScanMatchingRule;
            }
            set => this._m_prop_ScanMatchingRule = value;
        }
        private IValueProperty<ObjectID> _m_prop_ScanMatchingRule;

        public ObjectID ScanMatchingRule
        {
            get => _prop_ScanMatchingRule.Value;
            set => _prop_ScanMatchingRule.Value = value;
        }

        public static readonly System.Guid _fieldID_GridMatchingRule = new System.Guid("0cf7e16c-2275-4807-b34c-879e26b5abcf");
        virtual public IValueProperty<ObjectID> _prop_GridMatchingRule
        {
            get
            {
                if (_m_prop_GridMatchingRule == null)
                    _CreateProperty(_fieldID_GridMatchingRule, ref _m_prop_GridMatchingRule);

                return _m_prop_GridMatchingRule;
            }
            set => this._m_prop_GridMatchingRule = value;
        }
        private IValueProperty<ObjectID> _m_prop_GridMatchingRule;

        public ObjectID GridMatchingRule
        {
            get => _prop_GridMatchingRule.Value;
            set => _prop_GridMatchingRule.Value = value;
        }

        public static readonly System.Guid _fieldID_AreaIsMaximum = new System.Guid("54f35f48-a469-4cf3-8fc1-72de6b7b3dcf");
        virtual public IValueProperty<bool> _prop_AreaIsMaximum
        {
            get
            {
                if (_m_prop_AreaIsMaximum == null)
                    _CreateProperty(_fieldID_AreaIsMaximum, ref _m_prop_AreaIsMaximum);

                return _m_prop_AreaIsMaximum;
            }
            set => this._m_prop_AreaIsMaximum = value;
        }
        private IValueProperty<bool> _m_prop_AreaIsMaximum;

        public bool AreaIsMaximum
        {
            get => _prop_AreaIsMaximum.Value;
            set => _prop_AreaIsMaximum.Value = value;
        }

        public static readonly System.Guid _fieldID_ZoneIsArea = new System.Guid("05db40ec-bee7-4701-9809-a0b4ed1f8d73");
        virtual public IValueProperty<bool> _prop_ZoneIsArea
        {
            get
            {
                if (_m_prop_ZoneIsArea == null)
                    _CreateProperty(_fieldID_ZoneIsArea, ref _m_prop_ZoneIsArea);

                return _m_prop_ZoneIsArea;
            }
            set => this._m_prop_ZoneIsArea = value;
        }
        private IValueProperty<bool> _m_prop_ZoneIsArea;

        public bool ZoneIsArea
        {
            get => _prop_ZoneIsArea.Value;
            set => _prop_ZoneIsArea.Value = value;
        }
    }
}
