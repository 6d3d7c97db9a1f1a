/*
 * A header field whose source and babbling properties are both created by its field type with null
 * for the init expression and the expression, so the values passed in for them never reach the
 * field type.
 */
using System;

using VELNENEX.Core.Types;

namespace VELNENEX.Core
{
    public class ComplexFieldFlags : ComplexFieldHeader
    {
        public ComplexFieldFlags(IComplexProperty parent) : base(parent)
        {
        }

        public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            IPropertyBase objProp = _FieldType._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
            return objProp;
        }

        public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, object initExpression, Delegate expression)
        {
            IPropertyBase objProp = _FieldType._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, null, null);
            return objProp;
        }
    }
}
