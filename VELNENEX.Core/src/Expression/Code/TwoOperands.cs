namespace VELNENEX.Core.Expression.Code
{
    /// <summary> binary node; both operands are emitted (left first) before the operation </summary>
    public class TwoOperands : CodeBase
    {
        public CodeBase Op1;
        public CodeBase Op2;

        protected TwoOperands(CodeBase op1, CodeBase op2) : this(op1, op2, op1.ResultType)
        {
        }

        protected TwoOperands(CodeBase op1, CodeBase op2, Types.Type resultType) : base(resultType)
        {
            Op1 = op1;
            Op2 = op2;
        }

        public override bool IsConst
        {
            get { return Op1.IsConst && Op2.IsConst; }
        }

        public override void Generate(ICodeGenerator generator)
        {
            Op1.Generate(generator);
            Op2.Generate(generator);
        }

        /// <summary>
        /// Brings both operands to one type: equal types stay, numeric operands are widened to the
        /// higher ranked of both, and an object reference is compatible with a reference to one
        /// of its base classes. Returns false when no common type exists.
        /// </summary>
        public static bool MakeCompatible(ref CodeBase op1, ref CodeBase op2)
        {
            if (op1 == null || op2 == null || op1.ResultType == null || op2.ResultType == null)
                return false;
            if (SameType(op1.ResultType, op2.ResultType))
                return true;
            int rank1 = NumericRank(op1.ResultType);
            int rank2 = NumericRank(op2.ResultType);
            if (rank1 > 0 && rank2 > 0)
            {
                if (rank1 < rank2)
                    op1 = new Convert(op2.ResultType, op1);
                else
                    op2 = new Convert(op1.ResultType, op2);
                return true;
            }
            if (op1.ResultType is Types.Universal)
                return Convert(ref op1, op2.ResultType);
            if (op2.ResultType is Types.Universal)
                return Convert(ref op2, op1.ResultType);
            Types.ComplexType c1 = op1.ResultType as Types.ComplexType;
            Types.ComplexType c2 = op2.ResultType as Types.ComplexType;
            if (c1 != null && c2 != null)
                return c1.IsSubclassOf(c2) || c2.IsSubclassOf(c1);
            return false;
        }
    }
}
