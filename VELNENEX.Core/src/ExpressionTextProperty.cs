/*
 * Source property for expression text; it adds nothing beyond forwarding its constructor arguments
 * to SourceProperty.
 */
using VELNENEX.Core.Types;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
    public class ExpressionTextProperty<TPropertyType, TParentIndexType> : SourceProperty<TPropertyType, TParentIndexType>
    {
        public ExpressionTextProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }
    }
}
