/*
 * A complex field whose source properties are built as SourceProperty and whose babbling
 * properties as BabblingProperty. Both come from the field type with the field's own underlying
 * value type, ignoring the valueType argument. Unlike ExpressionResultField, it keeps the base
 * remote-copy behaviour.
 */
using System;

namespace VELNENEX.Core {
  public class ExpressionTextField : ComplexField {
    public const string _ClassIDString = "45CF88DB-F16A-40F4-B3F4-4084E205F646";

    public ExpressionTextField() {
    }
    public ExpressionTextField(IComplexProperty parent) : base(parent) {
    }

    public override IPropertyBase _CreateSourceProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
      return this._FieldType._CreateProperty(typeof(SourceProperty<,>), this._UnderlyingFieldValueType, parent, parentIndexType, parentIndex, initExpression, expression);
    }

    public override IPropertyBase _CreateBabblingProperty(Types.Type valueType, IPropertyBase parent, Type parentIndexType, object parentIndex, object initExpression, Delegate expression) {
      return this._FieldType._CreateProperty(typeof(BabblingProperty<,>), this._UnderlyingFieldValueType, parent, parentIndexType, parentIndex, initExpression, expression);
    }

    public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
  }
}
