/*
 * Marks a field as a header field whose view export writes nothing.
 */
namespace VELNENEX.Core
{
	public class ComplexFieldHeader : ComplexField
	{
        public ComplexFieldHeader(IComplexProperty parent) : base(parent)
        {
        }

        public override bool _IsHeaderField => true;

        public override void _ExportView(IExportContext context, IPropertyBase prop)
        {
        }
    }
}
