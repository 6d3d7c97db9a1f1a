/*
 * Abstract base for warnings; its protected constructor lets only subclasses create instances.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.Warnings
{
    public abstract class Warning
    {
        protected Warning()
        {
        }
    }
}
