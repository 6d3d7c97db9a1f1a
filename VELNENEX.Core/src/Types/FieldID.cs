/*
 * Variant of ID whose view export writes the Guid as text, and writes nothing at all for
 * Guid.Empty.
 */
using System;

namespace VELNENEX.Core.Types
{
	public class FieldID : ID
	{
		public	FieldID(IComplexProperty parent) : base(parent)
		{
		}

		public		override	void			_ExportView(IExportContext context, IPropertyBase prop)
		{
			IValueProperty<Guid> vp = prop as IValueProperty<Guid>;
			if (vp != null)
			{
				if (!vp.Value.Equals(Guid.Empty))
				{
					context.Writer.WriteValue(vp.Value.ToString());
				}
			}
		}
	}
}
