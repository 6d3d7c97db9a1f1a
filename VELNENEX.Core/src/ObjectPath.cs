using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELNENEX.Core
{
	/// <summary>A rooted object hierarchy.</summary>
	public class ObjectPath
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>The default path separator.</summary>
		public const char DefaultSeparator = '\\';

		/// <summary>Initializes a new instance of the <see cref="ObjectPath"/> class.</summary>
		/// <param name="source">The source object. Must be rooted in the chronicle.</param>
		public ObjectPath(Object source) : this(GetPathSegments(source))
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ObjectPath"/> class.</summary>
		public ObjectPath() : this(Array.Empty<Object>())
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ObjectPath"/> class.</summary>
		/// <param name="segments">The path segments. If rooted, the first segment is the root of the repository.</param>
		public ObjectPath(Object[] segments)
		{
			Segments = segments;
		}

		/// <summary>Gets the path segments.</summary>
		public Object[] Segments { get; }

		/// <summary>Converts a path segment array to a string, using the default path separator.</summary>
		/// <param name="segments">The segments.</param>
		/// <returns>The resulting path, or an empty string if and only if segments.Length == 0.</returns>
		public static string ToString(Object[] segments)
		{
			return new ObjectPath(segments).ToString();
		}

		/// <summary>Builds the path to an object, using the default path separator.</summary>
		/// <param name="source">The source object. Must be rooted in the chronicle.</param>
		/// <returns>The resulting path, or the empty string if source is rooted at the chronicle root (if source <c>is null</c>, an empty string is also returned).</returns>
		public static string ToString(Object source)
		{
			if (source == null)
			{
				return "";
			}

			return new ObjectPath(source).ToString();
		}

		/// <summary>Converts a path segment array to a string, using the default path separator.</summary>
		/// <param name="segments">The segments.</param>
		/// <returns>The resulting path, or an empty string if and only if segments.Length == 0.</returns>
		public static string ToString(string[] segments)
		{
			return string.Join(DefaultSeparator.ToString(), segments);
		}

		private static Object[] GetPathSegments(Object source)
		{
			if (source == null)
			{
				return Array.Empty<Object>();
			}

			// Tries the rooted chain first and falls back to the unrooted one, so the path stays
			// usable but may not start at the repository root.
			var segments = source._Parents(true);
			if (segments == null)
			{
				Log.Warn($"Cannot determine rooted path of '{source.Name}' ({source.ObjectID}).");
				segments = source._Parents(false);
			}
			if (segments == null || segments.Count == 0)
			{
				Log.Error("Unexpected empty result from _Parents.");
				// The path is never empty for a non-null source; at worst it is the object itself.
				segments = new List<Object> { source };
			}

			// _Parents returns the source first and its ancestors after it; reversing puts the
			// root first, which IsRooted and ToString expect.
			segments.Reverse();
			return segments.ToArray();
		}

		/// <summary>Determines whether this instance's path is empty.</summary>
		/// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
		public bool IsEmpty()
		{
			return Segments == null || Segments.Length == 0;
		}

		/// <summary>Determines whether this instance is rooted in the chronicle.</summary>
		public bool IsRooted()
		{
			if (IsEmpty())
			{
				return false;
			}
			var first = Segments.First();
			if (first == null)
			{
				return false;
			}
			// Rootedness depends only on the first segment matching the repository root ID, not on
			// the links between segments.
			var repository = first._Repository;
			var root = repository.Root;
			return first.ObjectID == root;
		}

		/// <summary>Determines whether this instance is a relative path.</summary>
		public bool IsRelative()
		{
			return !IsRooted();
		}

		/// <summary>Returns the path to an object.</summary>
		/// <param name="target">Which object to stop at.</param>
		/// <returns>The target object's sub-path.</returns>
		public ObjectPath CutBefore(ObjectID target)
		{
			if (IsEmpty())
			{
				throw new Access.ObjectNotFoundException(target);
			}
			// Keeps the target and everything after it; if the ID appears more than once, the
			// first match wins.
			int targetIndex = Array.FindIndex(Segments, x => x.ObjectID == target);
			if (targetIndex == -1)
			{
				throw new Access.ObjectNotFoundException(target);
			}
			return new ObjectPath(Segments.Skip(targetIndex).ToArray());
		}

		/// <summary>Returns this path, but without its first element.</summary>
		/// <returns>The modified path.</returns>
		/// <exception cref="InvalidOperationException">The path is empty.</exception>
		public ObjectPath CutFirst()
		{
			if (IsEmpty())
			{
				throw new InvalidOperationException();
			}
			return new ObjectPath(Segments.Skip(1).ToArray());
		}

		/// <summary>Appends one or more objects to this path.</summary>
		/// <param name="segments">The objects to append.</param>
		/// <returns>The extended path.</returns>
		public ObjectPath Append(params Object[] segments)
		{
			// Segments are not checked, so appending to a rooted path can give a chain that does
			// not join up.
			return new ObjectPath(Segments.Concat(segments).ToArray());
		}

		/// <summary>Converts an array of path segments to a string, using the default path separator.</summary>
		/// <returns>The resulting path, or <c>string.Empty</c> if the path is empty.</returns>
		public override string ToString()
		{
			return ToString(DefaultSeparator);
		}

		/// <summary>Converts an array of path segments to a string, using the specified path separator.</summary>
		/// <param name="separator">The path separator to use.</param>
		/// <returns>The resulting path, or <c>string.Empty</c> if the path is empty.</returns>
		public string ToString(char separator)
		{
			if (IsEmpty())
			{
				return "";
			}

			var segments = Segments;
			var rooted = false;
			// The root segment is dropped and shown as a leading separator, so the root alone
			// prints as a bare separator, for example "\".
			if (IsRooted())
			{
				segments = Segments.Skip(1).ToArray();
				rooted = true;
			}

			// Names are joined as they are, so a name that contains the separator cannot be split
			// back into the same segments.
			var pathArray = segments.Select(x => x.Name).ToArray();
			var path = string.Join(separator.ToString(), pathArray);

			if (rooted)
			{
				path = separator.ToString() + path;
			}

			return path;
		}
	}
}
