/*
 * Keeps a blob property as a reference. A full blob assigned to it is written to the repository,
 * and only a reference by ID is stored in the base value; every read looks the blob up again by
 * that ID. SetValue and the _Value setter follow the same steps: dispose the previous blob on an
 * ID change, write and reference a full blob, keep a reference as it is, and store
 * Blob.BlobData.Empty for an invalid ID.
 */
using System;
using log4net;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Blob = VELNENEX.Core.Types.Blob;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	public class BlobSourceProperty<TParentIndexType>
		: SourceProperty<Blob.BlobData, TParentIndexType>
		, IBlobProperty
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public BlobSourceProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression) : base(propertyType, parent, parentIndex, initExpression, expression) { }
		public BlobSourceProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression) : base(propertyType, parent, parentIndex, initExpression, null) { }

		#region | IValueProperty |

		public override void SetValue(Blob.BlobData value, bool notifyValueChanged, bool pushModification)
		{
			var repo = _Repository;
			// The previous blob is disposed before the new value is written, unless the new
			// value has the same ID.
			if (value.ID != base._Value.ID)
				repo.DisposeBlob(base._Value);

			if (value.ID.IsValid())
			{
				if (!value.IsReference)
				{
					repo.WriteBlob(value);
					// Only the reference is stored. The owning object is then forced to count as
					// modified, and the change is reported with a null old value.
					base.SetValue(Blob.BlobData.CreateReference(value.ID), notifyValueChanged, pushModification);
					_This._ForceModified = true;
					PropertyModified(this, null);
				}
				else
				{
					base.SetValue(value, notifyValueChanged, pushModification);
				}
			}
			else
			{
				base.SetValue(Blob.BlobData.Empty, notifyValueChanged, pushModification);
			}
		}

		public override Blob.BlobData Value
		{
			get
			{
				// Reading goes through the _Value getter, so each read fetches the blob from the
				// repository rather than returning the stored reference.
				return _Value;
			}
			set { SetValue(value, true, true); }
		}

		public override Blob.BlobData _Value
		{
			get
			{
				// An invalid stored ID and an ID the repository cannot resolve both yield
				// Blob.BlobData.Empty. Only the unresolved case logs a warning.
				if (m_Value.ID.IsValid())
				{
					var value = _Repository.GetBlob(m_Value.ID);
					if (value.ID.IsValid())
					{
						return value;
					}
					else
					{
						Log.WarnFormat("Blob ID: {0} not found in archive. Object = {1}::{2}", m_Value.ID, _This.ObjectID, _This.FullPath());
					}
				}
				return Blob.BlobData.Empty;
			}
			set
			{
				var repo = _Repository;
				if (value.ID != base._Value.ID)
					repo.DisposeBlob(base._Value);

				if (value.ID.IsValid())
				{
					if (!value.IsReference)
					{
						repo.WriteBlob(value);
						base.Value = Blob.BlobData.CreateReference(value.ID);
						_This._ForceModified = true;
						PropertyModified(this, null);
					}
					else
					{
						base._Value = value;
					}
				}
				else
				{
					base._Value = Blob.BlobData.Empty;
				}
			}
		}

		#endregion | IValueProperty |

		#region | IModificationAgent |

		public override void ApplyModification(Modification.Modification modification, Detail detail)
		{
			if (detail == null)
			{
				// No old value is captured here, unlike the babbling variants, so OnValueChanged
				// is raised with null.
				modification.Apply(this);
				EvalTargets();
				OnValueChanged(null, this);
			}
			else
			{
				Console.WriteLine("WARNING  : ({0}.ApplyModification) Detail != null ! : {1}", GetType().Name, detail.GetType().Name);
			}
		}

		#endregion | IModificationAgent |
	}
}
