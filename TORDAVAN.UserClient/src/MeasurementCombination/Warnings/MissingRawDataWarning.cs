/*
 * Records a result command together with its left and right operand commands. The operands are
 * fixed at construction, while Result can still be reassigned.
 */
using TORDAVAN.UserClient.MeasurementCombination.CombinedData;

namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public class MissingRawDataWarning : Warning
    {
        public MissingRawDataWarning(MeasureCommand result, MeasureCommand leftOperand, MeasureCommand rightOperand)
        {
            Result = result;
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
        }

        public MeasureCommand Result { get; set; }

        public MeasureCommand LeftOperand { get; private set; }

        public MeasureCommand RightOperand { get; private set; }
    }
}
