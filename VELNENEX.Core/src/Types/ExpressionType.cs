/*
 * Generic property type for ExpressionValue<T> values, each of which pairs an expression text with
 * a result property. Export writes an <Expression Text="..."> element that wraps the result's own
 * export; _Import reads that form, a bare text node or an empty element. Remote import chooses
 * between the text form used before version 10 and the element form. It pushes ValueChanged
 * modifications by temporarily linking a FieldDetail for the expression or result field into the
 * detail and clearing it afterwards. Results are imported only in a frozen context, and local copy
 * transfers only the expression text.
 */
using System;
using System.IO;
using System.Xml;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
	public class ExpressionType<T> : ComplexType, IExpression
	{
		/// <summary>
		/// Caches of the expression and result field descriptors, filled on first access by the
		/// properties below.
		/// </summary>
		private		ComplexField		_m_ExpressionField;
		private		ComplexField		_m_ResultField;

		public	ExpressionType(IComplexProperty parent)
			: base(parent, typeof(VELNENEX.Core.Expression.ExpressionValue<T>))
		{
		}

		protected	ExpressionType(IComplexProperty parent, System.Type expressionType)
			: base(parent, expressionType)
		{
		}

		public		ComplexField		_ExpressionField
		{
			get
			{
				// The field IDs come from ExpressionValue<int> for every T. If the lookup fails,
				// the field stays null and the lookup is retried on the next access.
				if (_m_ExpressionField == null)
				{
					_FieldIDTable.TryGetValue(
						VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Expression,
						out _m_ExpressionField);
				}
				return _m_ExpressionField;
			}
		}

		public		ComplexField		_ResultField
		{
			get
			{
				if (_m_ResultField == null)
				{
					_FieldIDTable.TryGetValue(
						VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Result,
						out _m_ResultField);
				}
				return _m_ResultField;
			}
		}

		public		override	IPropertyBase		_CreateSourceProperty(	Type valueType,
																			IPropertyBase parent,
																			System.Type parentIndexType,
																			object parentIndex,
																			object initExpression,
																			System.Delegate expression)
		{
			IPropertyBase prop = base._CreateSourceProperty(
												valueType,
												parent,
												parentIndexType,
												parentIndex,
												initExpression,
												expression);
			// The init expression is applied only to an object that was just created, so loading
			// an existing object keeps its stored expression. A non-string initExpression becomes
			// null through the as cast.
			if (initExpression != null)
			{
				IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	expValue
					= prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
				if (parent._Object.JustCreated)
				{
					expValue.Value.Expression = initExpression as string;
				}
			}

			return prop;
		}

		public		override	IPropertyBase		_CreateBabblingProperty(Type valueType,
																			IPropertyBase parent,
																			System.Type parentIndexType,
																			object parentIndex,
																			object initExpression,
																			System.Delegate expression)
		{
			IPropertyBase prop = base._CreateBabblingProperty(
												valueType,
												parent,
												parentIndexType,
												parentIndex,
												initExpression,
												expression);
			// Same rule as in _CreateSourceProperty: the init expression applies only to a freshly
			// created object.
			if (initExpression != null)
			{
				IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	expValue
					= prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
				if (parent._Object.JustCreated)
				{
					expValue.Value.Expression = initExpression as string;
				}
			}

			return prop;
		}

		public		override	IPropertyBase		_CreateProxyProperty(	Type valueType,
																			IPropertyBase parent,
																			System.Type parentIndexType,
																			object parentIndex)
		{
			IPropertyBase prop = base._CreateProxyProperty(
												valueType,
												parent,
												parentIndexType,
												parentIndex);
			return prop;
		}

		/// <summary>
		/// Empty means a null or zero-length expression text: "" and null both give true, while
		/// "1+2" gives false. A property that is not an expression of T counts as not empty.
		/// </summary>
		public		override	bool			IsEmpty(IPropertyBase prop)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null)
			{
				if (exp.Value.Expression != null)
				{
					return exp.Value.Expression.Length == 0;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The text comes from the result property's own type, so an expression shows its computed
		/// result, not its source. With no expression or no result property, the answer is "".
		/// </summary>
		public		override	string			_ToString(IPropertyBase prop)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null && exp.Value.Expression != null)
			{
				IPropertyBase	propRes = exp.Value._prop_Result;
				if (propRes != null)
				{
					return propRes.PropertyType._ToString(propRes);
				}
				return "";
			}
			return "";
		}

		public		override	string			_ToString(	IPropertyBase prop,
																string format,
																bool blankwhenzero)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null && exp.Value.Expression != null)
			{
				IPropertyBase	propRes = exp.Value._prop_Result;
				if (propRes != null)
				{
					return propRes.PropertyType._ToString(propRes, format, blankwhenzero);
				}
				return "";
			}
			return "";
		}

		/// <summary>
		/// Nothing is written when the expression text is null. Otherwise the result's export is
		/// nested inside the Expression element, which is the shape _Import expects.
		/// </summary>
		public		override	void			_Export(IExportContext context, IPropertyBase prop)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null && exp.Value.Expression != null)
			{
				context.Writer.WriteStartElement("Expression");
				context.Writer.WriteAttributeString("Text", exp.Value.Expression);
				exp.Value._prop_Result.PropertyType._Export(context, exp.Value._prop_Result);
				context.Writer.WriteEndElement();
			}
		}

		/// <summary>
		/// The view shows the expression's source text, not its result.
		/// </summary>
		public		override	void			_ExportView(IExportContext context, IPropertyBase prop)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = prop as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null && exp.Value.Expression != null)
			{
				context.Writer.WriteValue(exp.Value.Expression);
			}
		}

		public		override	bool			_Import(IPropertyBase target, ImportContext context)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	exp = target as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (exp != null)
			{
				// Three input forms are accepted: the Expression element written by _Export, a
				// plain text node that holds only the expression, and an end element, which means
				// an empty expression.
				if (context.Reader.NodeType == XmlNodeType.Element)
				{
					if (context.Reader.Name == "Expression")
					{
						// The attribute must be read before Read moves the reader off the element.
						exp.Value.Expression = context.Reader.GetAttribute("Text");
						if (!context.Reader.IsEmptyElement)
						{
							context.Reader.Read();
							if (context.Reader.HasValue)
							{
								// Stored results are taken only in a frozen context. Otherwise the
								// content is skipped up to the end element, and the result is not
								// filled from the input.
								if (context.IsFrozen)
								{
									exp.Value._prop_Result.PropertyType._Import(exp.Value._prop_Result, context);
								}
								else
								{
									context.SkipTo(XmlNodeType.EndElement);
								}
							}
							// Consumes the closing Expression tag only when the reader is on it.
							if (context.Accept("Expression", XmlNodeType.EndElement))
							{
								context.Reader.Read();
							}
						}
						else
						{
							// A self-closing element has no result content, so one read steps past
							// it.
							context.Reader.Read();
						}
					}
					else
					{
						context.Error("<Expression> omitted.");
					}
				}
				else if (context.Reader.NodeType == XmlNodeType.Text)
				{
					exp.Value.Expression = context.Reader.ReadContentAsString();
				}
				else if (context.Reader.NodeType == XmlNodeType.EndElement)
				{
					exp.Value.Expression = "";
				}
				else
				{
					context.Error("Error reading expression");
				}
			}
			return context.Reader.EOF;
		}

		/// <summary>
		/// Older form: the whole text content is the expression. BinaryWriter.Write(string) stores
		/// it with a length prefix, and that byte array becomes the ValueChanged payload.
		/// </summary>
		public				bool			_V01_RemoteImport(	ImportContext context,
																Detail detailHead,
																Detail detail)
		{
			string			expExpString = context.Reader.ReadContentAsString();
			MemoryStream	msExp = new MemoryStream();
			BinaryWriter	bwExp = new BinaryWriter(msExp);
			bwExp.Write(expExpString);
			bwExp.Flush();
			FieldDetail		expDetail = new FieldDetail(VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Expression);
			// Linking the FieldDetail makes the modification address the expression sub-field. The
			// link is cleared afterwards so the shared detail does not keep pointing there for
			// later pushes.
			detail.Link = expDetail;
			context.Repository.PushModification(new ValueChanged(detailHead, msExp.ToArray()));
			detail.Link = null;
			return context.Reader.EOF;
		}

		public				bool			_V10_RemoteImport(	ImportContext context,
																Detail detailHead,
																Detail detail)
		{
			if (context.Reader.Name == "Expression")
			{
				string			expExpString = context.Reader.GetAttribute("Text");
				// An empty or missing Text attribute pushes no modification, so the existing
				// expression stays as it is.
				if (!string.IsNullOrEmpty(expExpString))
				{
					MemoryStream	msExp = new MemoryStream();
					BinaryWriter	bwExp = new BinaryWriter(msExp);
					bwExp.Write(expExpString);
					bwExp.Flush();
					FieldDetail		expDetail = new FieldDetail(VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Expression);
					detail.Link = expDetail;
					context.Repository.PushModification(new ValueChanged(detailHead, msExp.ToArray()));
					detail.Link = null;
				}
				if (!context.Reader.IsEmptyElement)
				{
					context.Reader.Read();
					if (context.Reader.HasValue)
					{
						if (context.IsFrozen)
						{
							// The result is imported through the result field's own type, with the
							// detail linked to the result field, and only in a frozen context, as
							// in _Import.
							FieldDetail		expResult = new FieldDetail(VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Result);
							detail.Link = expResult;
							_ResultField._FieldType._RemoteImport(context, detailHead, detail);
							detail.Link = null;
						}
						else
						{
							context.SkipTo(XmlNodeType.EndElement);
						}
					}
					if (context.Accept("Expression", XmlNodeType.EndElement))
					{
						context.Reader.Read();
					}
				}
				else
				{
					context.Reader.Read();
				}
			}
			else
			{
				context.Error("<Expression> omitted.");
			}
			return context.Reader.EOF;
		}


		/// <summary>
		/// If the reader is on the closing Field tag, there is no value to read. A version below
		/// 10, or a text node in any version, takes the old text form; anything else takes the
		/// element form. For example, Version 12 on an Expression element goes to
		/// _V10_RemoteImport, and Version 12 on a text node goes to _V01_RemoteImport.
		/// </summary>
		public		override	bool			_RemoteImport(ImportContext context,
																Detail detailHead,
																Detail detail)
		{
			if (context.Reader.NodeType == XmlNodeType.EndElement && context.Reader.Name == "Field")
			{
				return context.Reader.EOF;
			}
			else if (context.Version < 10 || context.Reader.NodeType == XmlNodeType.Text)
			{
				return _V01_RemoteImport(context, detailHead, detail);
			}
			return _V10_RemoteImport(context, detailHead, detail);
		}

		/// <summary>
		/// Only the expression text is copied, never the result. A null source expression leaves
		/// the destination's expression as it was. Always returns null.
		/// </summary>
		public		override	IPropertyBase	_LocalCopy(	LocalCopyContext context,
																IPropertyBase source,
																IRepository dstRepository,
																IPropertyBase target)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	expsrc = source as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	expdst = target as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (expsrc != null && expdst != null)
			{
				if (expsrc.Value.Expression != null)
				{
					expdst.Value.Expression = expsrc.Value.Expression;
				}
			}
			return null;
		}

		/// <summary>
		/// Copies only the expression sub-property, delegating to its type with a FieldDetail for
		/// the expression field linked in. Nothing happens when detail is null.
		/// </summary>
		public		override	void			_RemoteCopy(RemoteCopyContext context,
																IPropertyBase source,
																Detail detailHead,
																Detail detail)
		{
			IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>	expsrc = source as IValueProperty<VELNENEX.Core.Expression.ExpressionValue<T>>;
			if (expsrc != null && detail != null)
			{
				IPropertyBase	propExp = expsrc.Value._prop_Expression;
				if (propExp != null)
				{
					Detail	expDetail = new FieldDetail(VELNENEX.Core.Expression.ExpressionValue<int>._fieldID_Expression);
					detail.Link = expDetail;
					propExp.PropertyType._RemoteCopy(context, propExp, detailHead, expDetail);
					detail.Link = null;
				}
			}
		}
	}
}
