/*
 * Reports a temperature from a PTC bricklet by dividing its raw reading by 100, so 2150 becomes
 * 21.50; with an IFNGEN adapter the F result is used unchanged.
 */
using Tinkerforge;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.Tinkerforge
{
    public sealed class TFIndustrialPTC : TFBricklet<ResponseData<Temperature>, BrickletIndustrialPTC>
    {
        protected override void GetData(ITF adapter, ResponseData<Temperature> response)
        {
            response.SetData(new Temperature { Value = bricklet.GetTemperature() / 100f });
        }

        protected override void GetData(IFNGEN adapter, ResponseData<Temperature> response)
        {
            response.SetData(new Temperature { Value = adapter.F() });
        }

        /// <summary>
        /// Yes means the bricklet reports no connected sensor; each read queries the bricklet anew.
        /// </summary>
        public OpenCircuitState OpenCircuit
        {
            get
            {
                if (bricklet.IsSensorConnected())
                    return OpenCircuitState.No;
                else
                    return OpenCircuitState.Yes;
            }
        }
    }
}
