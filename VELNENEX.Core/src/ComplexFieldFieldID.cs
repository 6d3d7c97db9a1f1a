/*
 * A field whose source and babbling properties are both created by its field type with a freshly
 * generated Guid passed as the init expression. The init expression and the expression given by
 * the caller are ignored, so each created property starts with its own unique ID.
 */
using System;

using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    internal class ComplexFieldFieldID : ComplexFieldInternal
    {
        public ComplexFieldFieldID(IComplexProperty parent) : base(parent)
        {
        }

        public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            IPropertyBase objProp = _FieldType._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, Guid.NewGuid(), null);
            return objProp;
        }

        public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            IPropertyBase objProp = _FieldType._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, Guid.NewGuid(), null);
            return objProp;
        }
    }
}
