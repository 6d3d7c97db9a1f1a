namespace VELNENEX.Core.Expression.Code
{
    /// <summary>
    /// Node of the expression code tree. Each node knows the repository type of its result and
    /// emits itself through an ICodeGenerator: operands first, then its own operation.
    /// </summary>
    public abstract class CodeBase
    {
        protected CodeBase(Types.Type resultType)
        {
            ResultType = resultType;
        }

        public Types.Type ResultType { get; set; }

        /// <summary> true when the value does not depend on any object or field </summary>
        public virtual bool IsConst
        {
            get { return false; }
        }

        /// <summary> scope in which members following this node (X.member) are searched </summary>
        public virtual Types.Type CurrentScope
        {
            get { return ResultType; }
        }

        public virtual void Generate(ICodeGenerator generator)
        {
        }

        /// <summary>
        /// Hook applied to the parsed tree before conversion and generation; the tree is used as
        /// parsed.
        /// </summary>
        public static CodeBase ExpressionShortcut(CodeBase code)
        {
            return code;
        }

        /// <summary>
        /// Numeric rank used to widen operands: Int32/UInt32 &lt; Int64/UInt64 &lt; Float &lt; Double.
        /// 0 means not numeric.
        /// </summary>
        internal static int NumericRank(Types.Type type)
        {
            if (type is Types.Int32 || type is Types.UInt32) return 1;
            if (type is Types.Int64 || type is Types.UInt64) return 2;
            if (type is Types.Float) return 3;
            if (type is Types.Double) return 4;
            return 0;
        }

        internal static bool SameType(Types.Type t1, Types.Type t2)
        {
            if (t1 == null || t2 == null) return false;
            return ReferenceEquals(t1, t2) || t1.ObjectID == t2.ObjectID;
        }

        /// <summary>
        /// Makes code deliver a value of targetType, wrapping it into a Convert node when a
        /// numeric conversion or an unboxing of a Universal value is needed. Object references
        /// are compatible when the class of the code derives from the target class. Returns false
        /// when the types cannot be brought together.
        /// </summary>
        public static bool Convert(ref CodeBase code, Types.Type targetType)
        {
            if (code == null || targetType == null || code.ResultType == null)
                return false;
            Types.Type source = code.ResultType;
            if (SameType(source, targetType))
                return true;
            if (source is Types.Universal)
            {
                code = new Convert(targetType, code);
                return true;
            }
            if (NumericRank(source) > 0 && NumericRank(targetType) > 0)
            {
                code = new Convert(targetType, code);
                return true;
            }
            Types.ComplexType sourceClass = source as Types.ComplexType;
            Types.ComplexType targetClass = targetType as Types.ComplexType;
            if (sourceClass != null && targetClass != null)
                return sourceClass.IsSubclassOf(targetClass);
            return false;
        }
    }
}
