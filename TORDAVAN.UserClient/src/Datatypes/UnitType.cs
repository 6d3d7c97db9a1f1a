/*
 * Converts between three forms of a measurement unit: fixed ObjectID constants, ResultUnit values
 * and text names, and produces display strings through ResultUnitExtensions.ToUnitString. All of
 * the mapping is static and does not touch the singleton instance. ObjectID.Null doubles as the
 * None unit, so an unrecognized ResultUnit or name yields the same ID as an explicit none. Adding
 * a unit means extending all three getUnit overloads, since each matches by explicit comparison.
 */
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;

    using TORDAVAN.General;
    using static TORDAVAN.General.Result;

    
    public class UnitType : Singleton
    {
        public UnitType(IComplexProperty parent) : base(parent) { }

        public override void _Initialize()
        {
            base._Initialize();
        }

        #region +++++ static functions +++++

        /// <summary>
        /// Incoming IDs are compared against these values with Equals, so an ID must match one of
        /// them exactly to be recognized.
        /// </summary>
        public readonly static ObjectID Lx = new ObjectID("7E4117E5-4711-E70B-0002-000000000001");
        public readonly static ObjectID McdProLx = new ObjectID("99057c05-87dc-46fc-b2c5-1d7a9ff2d69d");
        public readonly static ObjectID Cd = new ObjectID("7E4117E5-4711-E70B-0002-000000000002");
        public readonly static ObjectID mCd = new ObjectID("761fc551-e572-464a-b815-82c717be4d52");
        public readonly static ObjectID CdProQm = new ObjectID("130c6ebf-e1f0-4a15-af2a-797dbef71f86");
        public readonly static ObjectID mW = new ObjectID("006cc325-8b11-4f91-a10c-52e57c3af157");
        public readonly static ObjectID Lm = new ObjectID("72863aea-7ead-43b2-9093-1e7a349d3c85");
        /// <summary>
        /// None is ObjectID.Null itself, so a Null ID maps to NONE, and the fallbacks that return
        /// ObjectID.Null are indistinguishable from None.
        /// </summary>
        public readonly static ObjectID None = ObjectID.Null;
        /// <summary>
        /// Goes through getUnit, so an unrecognized ID produces the string for default(ResultUnit).
        /// </summary>
        public static string getUnitString(ObjectID unitId)
        {
            return ResultUnitExtensions.ToUnitString(getUnit(unitId));
        }
        /// <summary>
        /// Checks each constant in turn; an ID that matches none of them yields
        /// default(ResultUnit), whose meaning depends on how the enum is declared.
        /// </summary>
        public static ResultUnit getUnit(VELNENEX.Core.ObjectID unit)
        {
            if (unit.Equals(UnitType.Lx))
            {
                return ResultUnit.LX;
            }
            else if (unit.Equals(UnitType.McdProLx))
            {
                return ResultUnit.MCD_LX;
            }
            else if (unit.Equals(UnitType.Cd))
            {
                return ResultUnit.CD;
            }
            else if (unit.Equals(UnitType.mCd))
            {
                return ResultUnit.MCD;
            }
            else if (unit.Equals(UnitType.CdProQm))
            {
                return ResultUnit.CD_QM;
            }
            else if (unit.Equals(UnitType.mW))
            {
                return ResultUnit.MW;
            }
            else if (unit.Equals(UnitType.Lm))
            {
                return ResultUnit.LM;
            }
            else if (unit.Equals(UnitType.None))
            {
                return ResultUnit.NONE;
            }
            return default(ResultUnit);
        }

        /// <summary>
        /// Inverse of the ObjectID overload for the eight listed units; any other value returns
        /// ObjectID.Null, the same as UnitType.None.
        /// </summary>
        public static ObjectID getUnit(ResultUnit unit)
        {
            switch (unit)
            {
                case ResultUnit.LX:
                    return UnitType.Lx;
                case ResultUnit.CD:
                    return UnitType.Cd;
                case ResultUnit.MCD:
                    return UnitType.mCd;
                case ResultUnit.MW:
                    return UnitType.mW;
                case ResultUnit.MCD_LX:
                    return UnitType.McdProLx;
                case ResultUnit.CD_QM:
                    return UnitType.CdProQm;
                case ResultUnit.LM:
                    return UnitType.Lm;
                case ResultUnit.NONE:
                    return UnitType.None;
            }
            return ObjectID.Null;
        }

        public static string getUnitString(ResultUnit unit)
        {
            return ResultUnitExtensions.ToUnitString(unit);

        }

        /// <summary>
        /// Case-insensitive parse that accepts both symbols and full names; "lux" becomes "LUX" and
        /// returns Lx. Null or empty text defaults to Cd rather than None, while unrecognized text
        /// gives ObjectID.Null.
        /// </summary>
        public static ObjectID getUnit(string unit)
        {
            if (string.IsNullOrEmpty(unit))
            {
                return UnitType.Cd;
            }

            switch (unit.ToUpperInvariant())
            {
                case "LX":
                case "LUX":
                    return UnitType.Lx;
                case "CD":
                case "CANDELA":
                    return UnitType.Cd;
                case "MCD":
                case "MILLICANDELA":
                    return UnitType.mCd;
                case "MW":
                case "MILLIWATT":
                    return UnitType.mW;
                // The two compound units are accepted only in their symbol form.
                case "MCD/LX":
                    return UnitType.McdProLx;
                case "CD/QM":
                    return UnitType.CdProQm;
                case "LM":
                case "LUMEN":
                    return UnitType.Lm;
                case "NULL":
                case "NONE":
                    return UnitType.None;
            }

            return ObjectID.Null;
        }

        #endregion
    }
}
