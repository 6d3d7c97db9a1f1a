/*
 * Holds a constant boolean value with its bool type, and passes itself to the code generator's
 * boolean-literal hook.
 */
namespace VELNENEX.Core.Expression.Code
{
  public class BoolLiteral : Literal<bool>
  {
    public bool           Value;

    public BoolLiteral    (Types.Type boolType, bool value):base(boolType)
    {
      Value = value;
    }
    public override void  Generate(ICodeGenerator generator)
    {
      generator.GenBoolLiteral(this);
    }
  }
}
