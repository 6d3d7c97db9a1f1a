/*
 * An input-validation exception for a command that also records three object IDs: the bulb, the
 * supply mode that was selected and the supply mode the bulb has.
 */
namespace TORDAVAN.UserClient.InputValidation
{
    using VELNENEX.Core;

    using TORDAVAN.UserClient.Commands;

    public class BulbDoesNotSupportSupplyModeException(
        Command command,
        ObjectID bulb,
        ObjectID selectedSupplyMde,
        ObjectID bulbSupplyMode) : InputValidationException(command)
    {
        public ObjectID Bulb { get; } = bulb;

        public ObjectID SelectedSupplyMde { get; } = selectedSupplyMde;

        public ObjectID BulbSupplyMode { get; } = bulbSupplyMode;
    }
}
