using log4net;
using VELNENEX.Core.ConnectionConfiguration;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using VELNENEX.Core.Types.Persistence;
using System;

namespace VELNENEX.Core
{
	using Type = Types.Type;

	/// <summary> peer director for the factory. Construct the repository from serialized/compiled components. </summary>
	public interface IPropertyDirector
	{
		/// <summary> directorate of processing the repository to the persistent storage device </summary>
		/// <param name="factory">get all necessary parameter to create an instance from a factory</param>
		/// <param name="valueType">value type of the property</param>
		/// <param name="parent">parent property from repository</param>
		/// <param name="parentIndexType">type of index</param>
		/// <param name="parentIndex">index of the property</param>
		/// <returns>peer director processes the construction job</returns>
		IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex);

		/// <summary> directorate of processing the repository to the persistent storage device </summary>
		/// <typeparam name="T">result type which is a class</typeparam>
		/// <param name="factory">get all necessary parameter to create an instance from a factory</param>
		/// <param name="valueType">value type of the property</param>
		/// <param name="parent">parent property from repository</param>
		/// <param name="parentIndexType">type of index</param>
		/// <param name="parentIndex">index of the property</param>
		/// <param name="prop">reference to creator class</param>
		void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop) where T : class, IPropertyBase;
	}
}
