namespace VELNENEX.Core
{
    /// <summary> marks a field type whose value is computed by an expression </summary>
    public interface IExpression
    {
    }
}
