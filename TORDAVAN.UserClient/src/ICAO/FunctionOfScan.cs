/*
 * Gives a graphic function its data from one stored scan. PrepareScan looks up the Scan ObjectID
 * in the repository, takes that scan's data, and sets the value range and result unit from it.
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
    public class FunctionOfScan : GraphicFunction
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "3325db46-a882-43ca-bf4c-6d94ac7e800d";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly Guid _fieldID_Scan = new Guid("65bc900c-e1a9-429b-91c9-e0ea5fcf8294");

        // Creation methods
        public FunctionOfScan(IComplexProperty parent) : base(parent)
        {

        }
        /// <summary>
        /// Uses the same chain of early false returns as FunctionOfGrid.PrepareScan. After
        /// UpdateMinMax succeeds, it also sets ResultUnit from the unit of the scan data.
        /// </summary>
        public override bool PrepareScan()
        {
            if (Scan.IsNull())
                return false;
            // In TryGet<Scan>(Scan), the type argument is the Scan class and the argument is this
            // object's Scan id property; the two share a name.
            Scan scan = _Repository.TryGet<Scan>(Scan);
            if (scan == null)
                return false;
            ScanData = scan.GetScanData();
            if (ScanData == null)
                return false;

            if (!ScanData.UpdateMinMax())
                return false;
            ResultUnit = ScanData.Unit.ToUnitString();
            MinValue = ScanData.MinValue;
            MaxValue = ScanData.MaxValue;
            return true;
        }

        private IValueProperty<ObjectID> _m_prop_Scan;
        public virtual IValueProperty<ObjectID> _prop_Scan
        {
            get
            {
                if (_m_prop_Scan == null)
                    _CreateProperty(_fieldID_Scan, ref _m_prop_Scan);
                return _m_prop_Scan;
            }
            set
            {
                _m_prop_Scan = value;
            }
        }
        public ObjectID Scan
        {
            get
            {
                return _prop_Scan.Value;
            }
            set
            {
                _prop_Scan.Value = value;
            }
        }
    }
}
