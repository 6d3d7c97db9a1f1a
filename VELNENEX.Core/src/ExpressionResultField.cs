/*
 * A complex field whose source properties are built as ExpressionResultProperty and whose babbling
 * properties as GossipResultProperty. Both come from the field type with the field's underlying
 * value type, not from the valueType argument, and the field is identified by a fixed class ID.
 */
using System;

namespace VELNENEX.Core {

  public class ExpressionResultField : ComplexField {
    public const string _ClassIDString = "6EC42C73-44B7-4065-81F6-F47833CFF562";

    public ExpressionResultField() {
    }
    public ExpressionResultField(IComplexProperty parent)
      : base(parent) {
    }

    public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
      return this._FieldType._CreateProperty(typeof(ExpressionResultProperty<,>), this._UnderlyingFieldValueType, parent, parentIndexType, parentIndex, initExpression, expression);
    }

    public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
      return this._FieldType._CreateProperty(typeof(GossipResultProperty<,>), this._UnderlyingFieldValueType, parent, parentIndexType, parentIndex, initExpression, expression);
    }

    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

    /// <summary>
    /// Left empty, so a remote copy carries no value for this field.
    /// </summary>
    public override void _RemoteCopy(RemoteCopyContext context, IPropertyBase source, Modification.Detail detailHead, Modification.Detail detail) {
      // nothing to copy
    }

  }

}
