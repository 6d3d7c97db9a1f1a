/*
 * Sends assigned blobs to the repository as modifications instead of storing them locally, and
 * counts how many were sent. Reading the value synchronizes with the repository first whenever
 * that count is above zero.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	public class BlobProxyProperty<TParentIndexType> : BlobSourceProperty<TParentIndexType>, IProxyProperty
	{
		public BlobProxyProperty(Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression) : base(propertyType, parent, parentIndex, default(Blob.BlobData)) { }

		#region | IProxyProperty |

		private int _m_OutstandingMods = 0;
		public int _OutstandingMods
		{
			get { return _m_OutstandingMods; }
			protected set { _m_OutstandingMods = value; }
		}

		#endregion | IProxyProperty |

		#region | IValueProperty |

		public override void SetValue(Blob.BlobData value, bool notifyValueChanged, bool pushModification)
		{
			// A full blob with a valid ID is written to the repository first, and the modification
			// carries only a reference to its ID.
			if (value.ID.IsValid() && !value.IsReference)
			{
				_Repository.WriteBlob(value);
				PushModification(new ValueChanged(Blob._BlobToByteArray(Blob.BlobData.CreateReference(value.ID), false)));
			}
			else if (pushModification)
			{
				PushModification(new ValueChanged(Blob._BlobToByteArray(value, false)));
			}
			_OutstandingMods++;
		}

		public override Blob.BlobData Value
		{
			get
			{
				// A nonzero count means sent changes may not be visible yet, so the repository is
				// synchronized and the count reset before reading.
				if (_OutstandingMods > 0)
				{
					_Repository._Synchronize();
					_OutstandingMods = 0;
				}
				return base.Value;
			}
			set { SetValue(value, true, true); }
		}

		#endregion | IValueProperty |
	}
}
