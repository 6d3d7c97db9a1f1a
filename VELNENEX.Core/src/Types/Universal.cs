/*
 * Describes an untyped value bound to object that is not primitive, reports every property as
 * empty and exports nothing.
 */
using System;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.Types;


namespace VELNENEX.Core.Types
{
    public class Universal : Type
    {
        internal Universal()
        {

        }
        public Universal(IComplexProperty parent)
            : base(parent, typeof(object))
        {

        }

        public override bool IsPrimitive()
        {
            return false;
        }

        public override bool IsEmpty(IPropertyBase prop)
        {
            // Returns true for any property, whatever it holds.
            return true;
        }
        /// <summary>
        /// Writes nothing, replacing the base export of the ToString value.
        /// </summary>
        public override void _Export(IExportContext context, IPropertyBase prop)
        {
        }
    }
}
