namespace VELNENEX.Core
{
	using log4net;
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Expression;
	using VELNENEX.Core.Modification;
	using VELNENEX.Core.Storage.Message;
	using VELNENEX.Core.Types;
	using System;
	using Type = VELNENEX.Core.Types.Type;

	/// <summary> factory for properties with more than one peer implementation </summary>
	public interface IPropertyFactory
	{
		/// <summary> create a base property based on context information </summary>
		IPropertyBase _DelegateCreateProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex);

		/// <summary> create a base property based on context information </summary>
		IPropertyBase _DelegateCreateProperty(IDependenceTarget target, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex);

		/// <summary> create a result property based on context information </summary>
		void _DelegateCreateProperty<T>(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop) where T : class, IPropertyBase;

		/// <summary> create an expression based property </summary>
		/// <param name="valueType">value type of the property</param>
		/// <param name="parent">parent property from repository</param>
		/// <param name="parentIndexType">type of index</param>
		/// <param name="parentIndex">index of the property</param>
		/// <param name="initExpression">basic value initialization expression to ensure value type</param>
		/// <param name="expression">expression function call</param>
		/// <returns>new value instance (which is the basic dataflow source property on which an expression operates)</returns>
		IPropertyBase _CreateSourceProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression);

		/// <summary> create an expression based property </summary>
		/// <param name="valueType">value type of the property</param>
		/// <param name="parent">parent property from repository</param>
		/// <param name="parentIndexType">type of index</param>
		/// <param name="parentIndex">index of the property</param>
		/// <param name="initExpression">basic value initialization expression to ensure value type</param>
		/// <param name="expression">expression function call</param>
		/// <returns>new value instance (which is the basic dataflow source property on which an expression operates)</returns>
		IPropertyBase _CreateBabblingProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression);

		/// <summary> create a dummy property which is used to view the efectively created property class </summary>
		/// <param name="valueType">value type of the property</param>
		/// <param name="parent">parent property from repository</param>
		/// <param name="parentIndexType">type of index</param>
		/// <param name="parentIndex">index of the property</param>
		/// <returns>new value instance (which is the basic dataflow source property on which an expression operates)</returns>
		/// <remarks>property is to be destaroyed</remarks>
		IPropertyBase _CreateProxyProperty(Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex);
	}

	/// <summary>
	/// Proxy used to inspect the property class that would be created.
	/// </summary>
	public interface IProxyProperty
	{
		/// <summary>
		/// Number of modifications still pending on the proxy.
		/// </summary>
		int _OutstandingMods { get; }
	}
}
