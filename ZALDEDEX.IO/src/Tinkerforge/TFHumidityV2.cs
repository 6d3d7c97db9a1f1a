/*
 * Reports humidity from a humidity bricklet, so a raw reading of 4523 becomes 45.23; with an
 * IFNGEN adapter the result of its F method is used unchanged.
 */
using Tinkerforge;
using ZALDEDEX.Quantities;

namespace ZALDEDEX.IO.Tinkerforge
{
    public sealed class TFHumidityV2 : TFBricklet<ResponseData<Humidity>,BrickletHumidityV2>
    {
        protected override void GetData(ITF adapter, ResponseData<Humidity> response)
        {
            response.SetData(new Humidity { Value = bricklet.GetHumidity() / 100f });
        }

        protected override void GetData(IFNGEN adapter, ResponseData<Humidity> response)
        {
            response.SetData(new Humidity { Value = adapter.F() });
        }
    }
}
