/*
 * Describes a structure field that refers to the owning parent object. Property creation always
 * uses ObjectID as the value type, whatever valueType is passed. Traversal descends into the
 * parent only when the context asks for parents and the parent is not already a root object.
 * Remote import resolves the parent reference and records it in the import context's parent table.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core {
	/// <summary>
	/// The wrapper class for a parent field in a structure.
	/// </summary>
	public class ComplexFieldParent : ComplexFieldHeader {
		#region Constructor

		public ComplexFieldParent(IComplexProperty parent) : base(parent) { }

		#endregion

		public override IPropertyBase _CreateSourceProperty(VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
			// The valueType parameter is ignored, so the created property always holds an
			// ObjectID.
			return _FieldType._CreateProperty(typeof(SourceProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
		}

		public override IPropertyBase _CreateBabblingProperty(VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
			// Same as the source variant, but built from the babbling property template.
			return _FieldType._CreateProperty(typeof(BabblingProperty<,>), typeof(ObjectID), parent, parentIndexType, parentIndex, initExpression, expression);
		}

		public override TReturnType _Traverse<TReturnType, TContextType, TP1, TP2>(TContextType context, IPropertyBase prop, Type._TraverseObjectHandler<TContextType> objectHandler, Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest, Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
		{
			// This is a parent field.  If we are traversing a parent.
			if(context.TraverseParents)
			{
				// Check first to see if there is even a value.
				if ((prop != null) && !context.RootObjects.Contains(prop._This.ObjectID))
				{
					// Descend into the parent...unless it is already in the list.
					return _FieldType._Traverse<TReturnType, TContextType, TP1, TP2>(context, prop, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
				}
				else
				{
					// Also reached when prop is null, so a missing parent yields
					// default(TReturnType) instead of a descent.
					return default(TReturnType);
				}
			}
			else
			{
				// Do not open up the parent
				return default(TReturnType);
			}
		}

		public override void _Export(IExportContext context, IPropertyBase prop) {
			base._Export(context, prop);
		}

		public override bool _Import(IPropertyBase target, ImportContext context) {
			return base._Import(target, context);
		}

		#region Remote Communcation: Import, Copy

		public override bool _RemoteImport(ImportContext context, VELNENEX.Core.Modification.Detail detailHead, VELNENEX.Core.Modification.Detail detail)
		{
			string strXMLID = context.Reader.Value;
			// Turns the XML ID read from the current node into an ObjectID.
			ObjectID oid = context.GetReference(strXMLID, true);
			// Unresolved references are skipped, so the current object then gets no entry in
			// ObjectsParent.
			if (oid.IsValid())
			{
				context.ObjectsParent.Add(context.CurrentObjectID, oid);
			}

			// Advances the reader past the consumed value before returning, so the next read
			// starts after it.
			context.Reader.Read();

			return true;
		}

		public override IPropertyBase _LocalCopy(LocalCopyContext context, IPropertyBase source, IRepository dstRepository, IPropertyBase target)
		{
			if (source._This.ObjectID == context.MainID)
			{
			}
			// Every call returns null, whether or not the source is the copy's main object.
			return null;
		}

		public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Detail detailHead, Detail detail)
		{
		}

		#endregion
	}
}
