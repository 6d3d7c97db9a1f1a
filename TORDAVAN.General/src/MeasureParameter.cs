/*
 * Holds one untyped object value, set by the constructor and changeable later.
 */
namespace TORDAVAN.General
{
    public class MeasureParameter
    {
        public MeasureParameter(object parameterA)
        {
            ParameterA = parameterA;
        }

        public object ParameterA { get; set; }
    }
}
