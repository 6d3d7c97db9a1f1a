/*
 * Wraps a Guid as a value identifier whose empty value, Null, marks an uninitialized id. Ids come
 * from a Guid, a string, a byte array or New(). Equality, hashing, ordering and text all defer to
 * the wrapped Guid, so two ids match exactly when their Guids do. An id can also look up its name
 * in a repository and act as its own id provider.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VELNENEX.Core
{
	[Serializable]
	public struct ObjectID : IComparable, IEquatable<ObjectID>, INameProvider, IObjectIDProvider
	{
		public static readonly ObjectID Null = new ObjectID(Guid.Empty);
		/// <summary>
		/// Matches the 8-4-4-4-12 hex layout with every hyphen optional; being unanchored, it also
		/// finds an id inside longer text.
		/// </summary>
		public static Regex Regex = new Regex("[0-9A-Fa-f]{8}-?([0-9A-Fa-f]{4}-?){3}[0-9A-Fa-f]{12}");
		public const int Size = 16;

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		readonly Guid _guid;

		public Guid ObjectGUID
		{
			get { return _guid; }
		}

		public ObjectID(Guid guid)
		{
			_guid = guid;
		}

		public ObjectID(string objectID)
		{
			try
			{
				_guid = new Guid(objectID);
			}
			catch (Exception e)
			{
				Log.Error("Error parsing GUID \"" + objectID + "\" " + e.Message + "\n" + e.StackTrace);
				// Unlike TryParse, bad input here, null included, does not throw: the error is
				// logged and the id gets a fresh random Guid, so the result is never Null.
				_guid = Guid.NewGuid();
			}
		}

		public ObjectID(byte[] objectID)
		{
			// Guid expects exactly Size bytes here, in the layout ToByteArray produces, so the two
			// round-trip.
			_guid = new Guid(objectID);
		}

		public static ObjectID New()
		{
			return new ObjectID(Guid.NewGuid());
		}

		/// <summary>
		/// Устанавливает является ли идентификатор пустым и следовательно является неинициализированным
		/// </summary>
		/// <returns> Если пустой, то истину, иначе ложь</returns>
		public bool IsNull()
		{
			return _guid == Guid.Empty;
		}

		/// <summary>
		/// Устанавливает является ли идентификатор пустым и следовательно является неинициализированным
		/// </summary>
		/// <returns> Если не пустой, то истину, иначе ложь</returns>
		public bool IsValid()
		{
			return _guid != Guid.Empty;
		}

		public bool Equals(ObjectID o)
		{
			return _guid.Equals(o._guid);
		}

		public override bool Equals(object o)
		{
			return o is ObjectID && Equals((ObjectID) o);
		}

		public static bool TryParse(string input, out ObjectID objectID)
		{
			// Set first so that every false return leaves the output as Null.
			objectID = Null;
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}
			if (!Guid.TryParse(input, out Guid newGuid))
			{
				return false;
			}
			objectID = new ObjectID(newGuid);
			return true;
		}

		public static bool operator ==(ObjectID op1, ObjectID op2)
		{
			return op1.Equals(op2);
		}

		public static bool operator !=(ObjectID op1, ObjectID op2)
		{
			return !op1.Equals(op2);
		}

		public override int GetHashCode()
		{
			return _guid.GetHashCode();
		}

		#region INameProvider Members

		public string GetName(IRepository repository)
		{
			if (repository == null)
			{
				return null;
			}
			// Yields null when the repository holds no header for this id.
			return repository.TryGetHeader<Core.Object>(this)?.Name;
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is ObjectID)
			{
				return CompareTo((ObjectID) obj);
			}
			// Any non-ObjectID, null included, sorts before this id.
			return -1;
		}

		public int CompareTo(ObjectID other)
		{
			return _guid.CompareTo(other._guid);
		}

		#endregion

		public byte[] ToByteArray()
		{
			return _guid.ToByteArray();
		}

		public Guid ToGuid()
		{
			return _guid;
		}

		public override string ToString()
		{
			return _guid.ToString();
		}

		#region IObjectIDProvider Members

		ObjectID IObjectIDProvider.ObjectID
		{
			get { return this; }
		}

		#endregion
	}
}
