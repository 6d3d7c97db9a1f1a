using System;
using System.Linq;

namespace VELNENEX.Core
{
	/// <summary>Parses object paths to resolve them to object references.</summary>
	public class ObjectPathParser
	{
		/// <summary>Gets or sets the root of the relative paths that are being parsed.</summary>
		public Object RelativeRoot { get; set; }

		/// <summary>Gets or sets the repository.</summary>
		public IRepository Repository { get; set; }

		/// <summary>Gets or sets the path separator.</summary>
		public char Separator { get; set; } = ObjectPath.DefaultSeparator;

		/// <summary>Gets or sets the search options. Defaults to <c>new ReferenceSearchOptions()</c> with <see cref="ReferenceSearchOptions.IncludeHeader"/> set to  <c>false</c>.</summary>
		public ReferenceSearchOptions Options { get; set; } = CreateDefaultOptions();

		/// <summary>Initializes a new instance of the <see cref="ObjectPathParser"/> class.</summary>
		/// <param name="repository">The repository.</param>
		/// <param name="relativeRoot">The root of relative paths.</param>
		public ObjectPathParser(IRepository repository, Object relativeRoot = null)
		{
			Repository = repository;
			RelativeRoot = relativeRoot;
		}

		/// <summary>Parses the specified path input.</summary>
		/// <param name="input">The input.</param>
		/// <returns>An object reference. This will be the repository's root if input is the path separator.</returns>
		/// <exception cref="ArgumentException">The input path could not be parsed.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Repository"/> has not been set.</exception>
		/// <exception cref="ArgumentNullException"><c>input</c> is <c>null</c>.</exception>
		public Object Parse(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			// Whitespace-only input counts as not found rather than as an invalid argument.
			if (string.IsNullOrWhiteSpace(input))
			{
				throw new Access.ObjectNotFoundException(input);
			}

			if (Repository == null)
			{
				throw new InvalidOperationException($"{nameof(Repository)} must be set before calling {nameof(Parse)}");
			}

			input = input.Trim();
			// Input shaped like an ID is looked up by ID first, so an object whose name looks like
			// a GUID cannot be reached by that name.
			ObjectID? id = TryParseAsObjectID(input);
			if (id.HasValue)
			{
				return GetObject(id.Value);
			}

			// Input that starts with the separator, or any input when there is no relative root,
			// is resolved from the repository root only.
			if (input.First() == Separator || RelativeRoot == null)
			{
				return ParseRooted(input);
			}
			else
			{
				return ParseRelativeOrRooted(input);
			}
		}

		/// <summary>Gets the object.</summary>
		/// <param name="id">The id.</param>
		/// <returns>The object with the given id.</returns>
		/// <exception cref="Access.ObjectNotFoundException">The object could not be found.</exception>
		private Object GetObject(ObjectID id)
		{
			var value = Repository.TryGetHeader<Object>(id);
			if (value == null)
			{
				throw new Access.ObjectNotFoundException(id.ToString());
			}
			return value;
		}

		/// <summary>
		/// Resolves relative to RelativeRoot first, then from the repository root. If both fail,
		/// the first failure is reported, since it describes the relative attempt.
		/// </summary>
		private Object ParseRelativeOrRooted(string input)
		{
			try
			{
				return Parse(RelativeRoot, input);
			}
			catch (Access.ObjectNotFoundException originalException)
			{
				try
				{
					return ParseRooted(input);
				}
				catch (Access.ObjectNotFoundException)
				{
					throw new Access.ObjectNotFoundException(originalException);
				}
			}
		}

		private Object ParseRooted(string input)
		{
			var root = Repository._Root;
			if (input == Separator.ToString())
			{
				return root;
			}

			if (input.First() == Separator)
			{
				input = input.Substring(1);
			}

			return Parse(root, input);
		}

		private Object Parse(Object root, string input)
		{
			// Only one trailing separator is removed; any extra ones leave empty segments, which
			// never match.
			if (input.Last() == Separator)
			{
				input = input.Substring(0, input.Length - 1);
			}

			var segments = input.Split(Separator);
			var finder = new ObjectPathFinder(Repository, root)
			{
				Options = this.Options
			};
			return finder.Find(segments);
		}

		/// <summary>Tries to parse the specified input to determine whether it can be interpreted as an <see cref="ObjectID"/>.</summary>
		/// <param name="input">The input.</param>
		/// <returns>An object id or <c>null</c>.</returns>
		public static ObjectID? TryParseAsObjectID(string input)
		{
			// A length of 36 means the "D" form. A length of 38 fits both the braced "B" form and
			// the parenthesized "P" form, so both are tried. Other lengths are never treated as
			// IDs.
			if (input.Length == Guid.Empty.ToString("D").Length)
			{
				return TryParseExactAsObjectID(input, "D");
			}
			else if (input.Length == Guid.Empty.ToString("B").Length)
			{
				return TryParseExactAsObjectID(input, "B") ?? TryParseExactAsObjectID(input, "P");
			}

			return default;
		}

		private static ObjectID? TryParseExactAsObjectID(string input, string format)
		{
			var success = Guid.TryParseExact(input, format, out Guid guid);
			if (success)
			{
				return new ObjectID(guid);
			}
			return default;
		}

		private static ReferenceSearchOptions CreateDefaultOptions()
		{
			return new ReferenceSearchOptions
			{
				IncludeHeader = false,
				IncludeContainers = true,
				IncludeNestedComplexValues = true
			};
		}
	}
}
