/*
 * Base type for plotted curves, holding two kinds of state. Style and source settings are stored
 * fields: each has a Guid field ID, a backing IValueProperty created on first use through
 * _CreateProperty, and a typed property that reads and writes that holder's Value. The range, unit
 * and ScanData are runtime results that only an overridden PrepareScan fills in. Callers should
 * call PrepareScan and check that it returned true before trusting MinValue, MaxValue or ScanData.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using log4net;

using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

using VELNENEX.Core;
namespace TORDAVAN.UserClient.ICAO
{
    /// <summary>
    /// Base for plotted curves: style fields stored in the project, plus runtime data filled by
    /// PrepareScan.
    /// </summary>
    public class GraphicFunction : VELNENEX.Core.Object
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The text form and the parsed ObjectID describe the same class ID and must stay equal;
        /// the two curve subclasses in this document declare their own pair, which hides these.
        /// </summary>
        public const string _ClassIDString = "fb5bc970-2b65-4145-b2c6-6e93b17a12f5";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        /// <summary>
        /// Each field ID below is passed to _CreateProperty by one property getter only, and that
        /// pairing ties a stored value to its property.
        /// </summary>
        public static readonly Guid _fieldID_Color = new Guid("6596cb01-385b-49ac-8941-655ebb2a0f76");
        public static readonly Guid _fieldID_Linetype = new Guid("3d918882-0d7a-42de-8439-d34eaa1fe309");
        public static readonly Guid _fieldID_Linewidth = new Guid("d79bbcf9-0f86-4049-8ad7-a5021ef68c67");
        public static readonly Guid _fieldID_LegendText = new Guid("c76511fe-8ebc-4aa8-9baf-72666167f051");
        public static readonly Guid _fieldID_FunctiionType = new Guid("351c2bdf-2408-4d11-b020-88f8641c132f");
        public static readonly Guid _fieldID_SourceType = new Guid("6db4760e-966d-4e2d-b615-500517223dd0");
        public static readonly Guid _fieldID_MedianFrom = new Guid("d4f9d3db-6ddc-4cd3-81ff-27e47b709797");
        public static readonly Guid _fieldID_MedianTo = new Guid("dc408b6e-8834-4f51-83ab-b04c6f0700d4");

        /// <summary>
        /// ScanData, MinValue, MaxValue and ResultUnit are runtime results and are not stored
        /// through field IDs.
        /// </summary>
        public TORDAVAN.UserClient.Data.Blocks.ScanData ScanData { get; protected set; }
        /// <summary>
        /// Subclasses overwrite the range only when preparation succeeds, so after a failed call
        /// these may still hold an older curve's range.
        /// </summary>
        public float MinValue { get; protected set; }
        public float MaxValue { get; protected set; }
        /// <summary>
        /// Of the two curve types in this document, only the scan-based one replaces this text.
        /// </summary>
        public string ResultUnit { get; protected set; }
        // Creation methods
        public GraphicFunction(IComplexProperty parent) : base(parent)
        {
            // Starts with an inverted range (Min above Max) so any real value replaces both
            // bounds; while unprepared, MinValue > MaxValue.
            MinValue = float.MaxValue;
            // float.MinValue is the most negative float (about -3.4e38), not the smallest positive
            // one, so any real sample is above it.
            MaxValue = float.MinValue;
            // Placeholder shown until a subclass sets a real unit.
            ResultUnit = "??";
        }

        /// <summary>
        /// The base curve has no data source, so preparation always fails; subclasses override this
        /// to load their data.
        /// </summary>
        public virtual bool PrepareScan()
        {
            return false;
        }

        /// <summary>
        /// The holder stays null until first access, so an object that never touches Color never
        /// creates that stored field.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_Color;
        public virtual IValueProperty<ObjectID> _prop_Color
        {
            get
            {
                // Passing the field by ref lets _CreateProperty fill it, so later reads reuse the
                // same holder instead of creating another.
                if (_m_prop_Color == null)
                    _CreateProperty(_fieldID_Color, ref _m_prop_Color);
                return _m_prop_Color;
            }
            set
            {
                // The setter swaps the whole holder, not its value; assigning null makes the next
                // read create a fresh one.
                _m_prop_Color = value;
            }
        }
        /// <summary>
        /// Color is an ObjectID reference to another object, not a color value, and reading it
        /// creates the holder as a side effect.
        /// </summary>
        public ObjectID Color
        {
            get
            {
                return _prop_Color.Value;
            }
            set
            {
                _prop_Color.Value = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_Linetype;
        public virtual IValueProperty<ObjectID> _prop_Linetype
        {
            get
            {
                if (_m_prop_Linetype == null)
                    _CreateProperty(_fieldID_Linetype, ref _m_prop_Linetype);
                return _m_prop_Linetype;
            }
            set
            {
                _m_prop_Linetype = value;
            }
        }
        public ObjectID Linetype
        {
            get
            {
                return _prop_Linetype.Value;
            }
            set
            {
                _prop_Linetype.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_Linewidth;
        /// <summary>
        /// Virtual like every holder accessor here, so a subclass can supply its own holder for
        /// this field.
        /// </summary>
        public virtual IValueProperty<float> _prop_Linewidth
        {
            get
            {
                if (_m_prop_Linewidth == null)
                    _CreateProperty(_fieldID_Linewidth, ref _m_prop_Linewidth);
                return _m_prop_Linewidth;
            }
            set
            {
                _m_prop_Linewidth = value;
            }
        }
        /// <summary>
        /// The width is passed through unchanged, with no check for zero or negative values.
        /// </summary>
        public float Linewidth
        {
            get
            {
                return _prop_Linewidth.Value;
            }
            set
            {
                _prop_Linewidth.Value = value;
            }
        }
        private IValueProperty<string> _m_prop_LegendText;
        public virtual IValueProperty<string> _prop_LegendText
        {
            get
            {
                if (_m_prop_LegendText == null)
                    _CreateProperty(_fieldID_LegendText, ref _m_prop_LegendText);
                return _m_prop_LegendText;
            }
            set
            {
                _m_prop_LegendText = value;
            }
        }
        /// <summary>
        /// Returns whatever string the holder holds; no default text is set in this class.
        /// </summary>
        public string LegendText
        {
            get
            {
                return _prop_LegendText.Value;
            }
            set
            {
                _prop_LegendText.Value = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_FunctiionType;
        public virtual IValueProperty<ObjectID> _prop_FunctiionType
        {
            get
            {
                if (_m_prop_FunctiionType == null)
                    _CreateProperty(_fieldID_FunctiionType, ref _m_prop_FunctiionType);
                return _m_prop_FunctiionType;
            }
            set
            {
                _m_prop_FunctiionType = value;
            }
        }
        /// <summary>
        /// The field keeps its spelling because the name pairs with the stored field ID above.
        /// </summary>
        public ObjectID FunctiionType
        {
            get
            {
                return _prop_FunctiionType.Value;
            }
            set
            {
                _prop_FunctiionType.Value = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_SourceType;
        public virtual IValueProperty<ObjectID> _prop_SourceType
        {
            get
            {
                if (_m_prop_SourceType == null)
                    _CreateProperty(_fieldID_SourceType, ref _m_prop_SourceType);
                return _m_prop_SourceType;
            }
            set
            {
                _m_prop_SourceType = value;
            }
        }
        /// <summary>
        /// The shown code never compares SourceType with the actual subclass, so it can disagree
        /// with where PrepareScan really reads data.
        /// </summary>
        public ObjectID SourceType
        {
            get
            {
                return _prop_SourceType.Value;
            }
            set
            {
                _prop_SourceType.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_MedianFrom;
        public virtual IValueProperty<float> _prop_MedianFrom
        {
            get
            {
                if (_m_prop_MedianFrom == null)
                    _CreateProperty(_fieldID_MedianFrom, ref _m_prop_MedianFrom);
                return _m_prop_MedianFrom;
            }
            set
            {
                _m_prop_MedianFrom = value;
            }
        }
        /// <summary>
        /// MedianFrom and MedianTo are stored as given; the shown code neither checks their order
        /// nor uses them.
        /// </summary>
        public float MedianFrom
        {
            get
            {
                return _prop_MedianFrom.Value;
            }
            set
            {
                _prop_MedianFrom.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_MedianTo;
        /// <summary>
        /// Follows the same lazy pattern as MedianFrom and is the other end of the same pair.
        /// </summary>
        public virtual IValueProperty<float> _prop_MedianTo
        {
            get
            {
                if (_m_prop_MedianTo == null)
                    _CreateProperty(_fieldID_MedianTo, ref _m_prop_MedianTo);
                return _m_prop_MedianTo;
            }
            set
            {
                _m_prop_MedianTo = value;
            }
        }
        public float MedianTo
        {
            get
            {
                return _prop_MedianTo.Value;
            }
            set
            {
                _prop_MedianTo.Value = value;
            }
        }
    }
}
