using VELNENEX.Core.Expression;
using VELNENEX.Core.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	/// <summary> any dependence source that influences the result value </summary>
	public interface IDependenceSource
	{
		/// <summary>
		/// Targets that are invalidated or re-evaluated when this source changes.
		/// </summary>
		IEnumerable<IDependenceTarget> DependenceTargets { get; }

		bool ContainsTarget(IDependenceTarget property);
		void AddTarget(IDependenceTarget property);

		/// <summary> remove connection to a target which is going to be deleted </summary>
		/// <param name="finalRemove">true if the target will not establish a connection on its own again</param>
		void RemoveTarget(IDependenceTarget property, bool finalRemove = false);

		/// <summary> shift all targets at once from the old source instance to a new instance </summary>
		void MoveTargets(IDependenceSource dst);

		/// <summary> immediately evaluate all targets again </summary>
		void EvalTargets();
		string TargetsToString();
	}

	/// <summary> any dependence target that is influenced by the source value
	///	 it is invalidated if any of its dependence sources are modified
	/// typically properties from different objects </summary>
	public interface IDependenceTarget
	{
		/// <summary>
		/// Calculated marks a valid cached result; Calculating is an int rather than a bool so
		/// nested or re-entrant evaluations can be counted.
		/// </summary>
		bool Calculated { get; set; }
		int Calculating { get; set; }
		bool ContainsSource(IDependenceSource property);
		void AddSource(IDependenceSource property);
		void RemoveSource(IDependenceSource property);
		/// <summary>
		/// RemoveDependencies only detaches this target from its sources, while DeleteDependencies
		/// is the variant used when the target itself goes away.
		/// </summary>
		void RemoveDependencies();
		void DeleteDependencies();
		void Invalidate();
		/// <summary>
		/// Re-evaluates in response to one specific source; the parameterless overload re-evaluates
		/// against all sources.
		/// </summary>
		void Evaluate(IDependenceSource source);
		void Evaluate();

		/// <summary>
		/// Sources must mirror each source's DependenceTargets list, so add and remove on both
		/// sides together.
		/// </summary>
		List<IDependenceSource> DependenceSources { get; set; }
	}

	/// <summary> property that is part of an expression </summary>
	public interface IExpressionTargetProperty : IDependenceTarget
	{
		/// <summary> reference to evaluate </summary>
		Delegate _Expression { get; set; }
	}

	/// <summary> interface with most properties of expression objects </summary>
	public interface IExpressionEnvironment
	{
		/// <summary> evaluate core part of expression and its dependents </summary>
		void Evaluate();

		/// <summary>
		/// Source text of the expression, held as a property so that edits to it are propagated
		/// like any other value.
		/// </summary>
		IValueProperty<string> _ExpressionText { get; }
		Type _ResultType { get; }
		ComplexType _EnvironmentScope { get; }
		bool _IsEmpty { get; }
		bool _IsExplicit { get; set; }
		/// <summary>
		/// A const expression holds a fixed value set through SetConstValue rather than being
		/// evaluated.
		/// </summary>
		bool _IsConst { get; set; }
		bool _IsUserDefined { get; }
		bool _IsAuto { get; set; }
	}

	/// <summary> interface that generalizes a more general type </summary>
	public interface IExpressionResultProperty<TResultType> : IDependenceTarget
	{
		/// <summary>
		/// Stores a fixed result together with its expression text; by default it is marked const
		/// and not explicit.
		/// </summary>
		void SetConstValue(string expression, TResultType val, bool isExplicit = false, bool isConst = true);
	}
}
