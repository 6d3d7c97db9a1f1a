/*
 * Expression node with no operands that stands for the default value of its ResultType; the
 * generator receives the node itself.
 */
namespace VELNENEX.Core.Expression.Code
{
    /// <summary> default value of a type (null, "", 0) </summary>
    public class Default : CodeBase
    {
        protected Default(Types.Type type) : base(type)
        {
        }

        public static CodeBase Create(Types.Type type)
        {
            return new Default(type);
        }

        /// <summary>
        /// Constant because its value depends on no object or field.
        /// </summary>
        public override bool IsConst
        {
            get { return true; }
        }

        public override void Generate(ICodeGenerator generator)
        {
            generator.GenDefault(this);
        }
    }
}
