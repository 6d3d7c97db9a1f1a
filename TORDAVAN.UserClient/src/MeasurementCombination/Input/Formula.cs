/*
 * Stores a combination formula as an object whose Type and Text fields are lazily created value
 * properties, keyed by field GUIDs. ToInternalFormat turns the stored form into a parsed and
 * checked Formulas.Formula for a given measurement count.
 */
using VELNENEX.Core;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination.Formulas;

namespace TORDAVAN.UserClient.MeasurementCombination.Input
{
    /// <summary>
    /// Stored formula of a combination: a prebuilt formula type (<see cref="CombinationFormulaType"/>)
    /// or, for the type Custom, the formula text.
    /// </summary>
    public class Formula : Object
    {
        new public const string _ClassIDString = "0b8c9b43-4056-4ffe-93b7-2e110f4e34c6";
        /// <summary>
        /// Declared with new to hide the base class ID, so this type's own ID is used for it.
        /// </summary>
        new public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Formula(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The formula for the given number of measurements; throws the FormulaExceptions of
        /// the parser and ArgumentException for an unknown formula type.
        /// </summary>
        public Formulas.Formula ToInternalFormat(int measurementCount)
        {
            PrebuiltFormula prebuiltFormula = CombinationFormulaType.Convert(Type);
            // None marks the custom type; only then is Text parsed.
            if (prebuiltFormula == PrebuiltFormula.None)
            {
                return new Formulas.Formula(Text, measurementCount);
            }
            // A prebuilt formula builds its own text from the count, and the stored Text is
            // ignored.
            return new Formulas.Formula(prebuiltFormula, measurementCount);
        }

        public static readonly System.Guid _fieldID_Type = new System.Guid("900581da-275d-40a4-aa23-c8b07a872559");
        virtual public IValueProperty<ObjectID> _prop_Type
        {
            get
            {
                // The property is created on first access through _CreateProperty with the field
                // ID, and cached; the setter can replace it.
                if (_m_prop_Type == null)
                    _CreateProperty(_fieldID_Type, ref _m_prop_Type);

                return _m_prop_Type;
            }
            set => this._m_prop_Type = value;
        }
        private IValueProperty<ObjectID> _m_prop_Type;

        public ObjectID Type
        {
            get => _prop_Type.Value;
            set => _prop_Type.Value = value;
        }

        public static readonly System.Guid _fieldID_Text = new System.Guid("ae135808-19b4-4332-b084-d6205347bf0d");
        virtual public IValueProperty<string> _prop_Text
        {
            get
            {
                // Same lazy creation as _prop_Type, with the Text field ID.
                if (_m_prop_Text == null)
                    _CreateProperty(_fieldID_Text, ref _m_prop_Text);

                return _m_prop_Text;
            }
            set => this._m_prop_Text = value;
        }
        private IValueProperty<string> _m_prop_Text;

        public string Text
        {
            get => _prop_Text.Value;
            set => _prop_Text.Value = value;
        }
    }
}
