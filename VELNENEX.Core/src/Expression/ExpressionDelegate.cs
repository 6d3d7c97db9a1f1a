namespace VELNENEX.Core.Expression
{
	/// <summary> compiled expression evaluated in the scope of a complex value for a dependence target </summary>
	public delegate TResultType ExpressionDelegate<TResultType>(ComplexValue This, IDependenceTarget target);
}
