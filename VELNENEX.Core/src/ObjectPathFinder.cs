using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace VELNENEX.Core
{
	/// <summary>Searches for the path specified in an array from the given root. Each array entry corresponds to an object name. </summary>
	public class ObjectPathFinder
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>Gets or sets the search options.</summary>
		public ReferenceSearchOptions Options { get; set; } = new ReferenceSearchOptions();

		/// <summary>Gets or sets a value indicating whether object names are compared case insensitively.</summary>
		public bool IgnoreCase { get; set; } = true;

		/// <summary>Initializes a new instance of the <see cref="ObjectPathFinder"/> class.</summary>
		/// <param name="repository">The repository to search in.</param>
		/// <param name="root">Specifies an alternative root. If <c>null</c>, <paramref name="repository"/>'s root will be used.</param>
		public ObjectPathFinder(IRepository repository, Object root = null)
		{
			if (repository == null)
			{
				throw new ArgumentNullException(nameof(repository));
			}
			Repository = repository;
			Root = root;
		}

		/// <summary>Initializes a new instance of the <see cref="ObjectPathFinder"/> class.</summary>
		/// <param name="root">The root to search from. Its <c>_Repository</c> must be valid.</param>
		public ObjectPathFinder(Object root)
		{
			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}
			Root = root;
			Repository = root._Repository;
			if (Repository == null)
			{
				throw new InvalidOperationException("Root does not have a Repository");
			}
		}

		/// <summary>Gets or sets the root to start searching at. If <c>null</c>, uses <see cref="Repository"/>.<c>_Root</c>.</summary>
		public Object Root { get; set; }

		/// <summary>Gets or sets the repository.</summary>
		public IRepository Repository { get; set; }

		/// <summary>Gets the actual root (the value of the <see cref="Root"/> property if it is set; otherwise <c>repository._Root</c>.</summary>
		public Object ActualRoot => Root ?? Repository._Root;

		/// <summary>Finds the object relative to the root and throws an exception if it cannot be found.</summary>
		/// <param name="path">The path to follow.</param>
		/// <returns>The Object at the specified path.</returns>
		/// <exception cref="Access.ObjectNotFoundException">If the specified path could not be found.</exception>
		/// <exception cref="ArgumentNullException"><c>path</c> is <c>null</c>.</exception>
		public Object Find(params string[] path)
		{
			return Find(ActualRoot, path, true);
		}

		/// <summary>Tries to find the Object relative to the root and returns <c>null</c> if it fails.</summary>
		/// <param name="path">The path to follow.</param>
		/// <returns>The Object at the specified path, or <c>null</c>.</returns>
		/// <exception cref="ArgumentNullException"><c>path</c> is <c>null</c>.</exception>
		public Object TryFind(params string[] path)
		{
			return Find(ActualRoot, path, false);
		}

		/// <summary>
		/// The search starts from the given root, and ".." can climb above it through GetParent.
		/// </summary>
		private Object Find(Object root, string[] path, bool throwExceptions)
		{
			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			return FindNext(root, path, root, new string[0], throwExceptions, 0);
		}

		private Object FindNext(Object current, string[] remainingPath, Object root, string[] traversedPath, bool throwExceptions, int depth)
		{
			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}
			if (current == null)
			{
				throw new ArgumentNullException(nameof(current));
			}
			// A null or empty path resolves to the current object, so Find() with no arguments
			// returns the root.
			if (remainingPath == null || remainingPath.Length == 0)
			{
				return current;
			}

			// Limits the recursion depth; each segment adds one level, so a path of more than
			// about 1000 segments is reported as not found.
			if (depth > 1000)
			{
				Log.Warn("Max search depth exceeded");
				OnObjectNotFound(current, root, traversedPath, throwExceptions);
				return null;
			}
			depth++;

			var first = remainingPath.First();
			// Copies are made rather than changed in place, so each level of recursion keeps its
			// own traversed path for error reports.
			traversedPath = traversedPath.Concat(new[] { first }).ToArray();
			remainingPath = remainingPath.Skip(1).ToArray();

			if (first == ".")
			{
				return FindNext(current, remainingPath, root, traversedPath, throwExceptions, depth);
			}
			// ".." at the top of the hierarchy, where there is no parent, falls through to the
			// not-found handling.
			if (first == "..")
			{
				var parent = GetParent(current);
				if (parent != null)
				{
					return FindNext(parent, remainingPath, root, traversedPath, throwExceptions, depth);
				}
			}
			else
			{
				var child = FindChild(current, first);
				if (child != null)
				{
					return FindNext(child, remainingPath, root, traversedPath, throwExceptions, depth);
				}
			}

			OnObjectNotFound(current, root, traversedPath, throwExceptions);
			return null;
		}

		private Object FindChild(Object current, string name)
		{
			// Returns the first child that matches, so when sibling names clash only as far as
			// IgnoreCase allows, the order of GetChildren decides the result.
			var children = current.GetChildren(Options);
			foreach (var child in children)
			{
				if (Matches(child, name))
				{
					return child;
				}
			}
			return null;
		}

		private bool Matches(Object child, string name)
		{
			if (child == null)
			{
				return false;
			}
			// Children without a name can never match, even when the segment being searched for is
			// empty, such as the segment left by a doubled separator.
			if (string.IsNullOrEmpty(child.Name))
			{
				return false;
			}

			var comparison = IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
			return child.Name.Equals(name, comparison);
		}

		private Object GetParent(Object current)
		{
			// A parent that points back to the object itself counts as having no parent, and the
			// rooted parent chain is used instead.
			var parent = current._Parent;
			if (parent != null && parent.ObjectID != current.ObjectID)
			{
				return parent;
			}

			var parents = current._Parents(true);
			if (parents == null || parents.Count < 2)
			{
				return null;
			}
			// The chain starts with the object itself, so the second entry is its parent.
			return parents.Skip(1).First();
		}

		private void OnObjectNotFound(Object parent, Object root, string[] path, bool throwExceptions)
		{
			var notFoundPath = ObjectPath.ToString(path);
			// A leading separator is added only when the search started at the repository root,
			// which matches the rooted form used by ObjectPath.
			if (root.ObjectID == Repository.Root)
			{
				notFoundPath = "\\" + notFoundPath;
			}

			Log.Debug($"Path '{notFoundPath}' not found in '{root.Name}' ({root.ObjectID})");

			if (throwExceptions)
			{
				// path.Last() is the segment that failed, because the traversed path always ends
				// with it.
				throw new Access.ObjectNotFoundException(notFoundPath, path.Last(), parent);
			}
		}
	}
}
