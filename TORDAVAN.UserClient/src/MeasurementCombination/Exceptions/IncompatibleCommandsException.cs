/*
 * Signals two commands that cannot be combined, and keeps both of them; Group and ManualPoint
 * raise it when the partner's type differs. The message defaults to empty and the inner exception
 * to null.
 */
using System;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;

namespace TORDAVAN.UserClient.MeasurementCombination.Exceptions
{
    public class IncompatibleCommandsException : IncompatibleObjectsException
    {
        internal IncompatibleCommandsException(MeasureCommand command1, MeasureCommand command2,
                                               string message = "", Exception innerException = null)
            : base(message, innerException)
        {
            Command1 = command1;
            Command2 = command2;
        }

        public MeasureCommand Command1 { get; set; }
        public MeasureCommand Command2 { get; set; }
    }
}
