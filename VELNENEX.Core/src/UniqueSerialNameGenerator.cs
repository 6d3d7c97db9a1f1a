/*
 * Builds a name that is not yet used in a container. It collects the container's item names
 * through GetName and returns the candidate if it is free. Otherwise it asks SerialNameGenerator
 * for serial variants numbered 2 to MaxSerialNumber and returns the first unused one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.General.Strings;

namespace VELNENEX.Core
{
	public class UniqueSerialNameGenerator
	{
		public const string DefaultFormat = "{0} ({1})";
	
		public static string DefaultGetName(object obj, IRepository repository)
		{
			var named = obj as INameProvider;
			return named == null ? null : named.GetName(repository);
		}

		public ISerialStringGenerator SerialNameGenerator { get; set; } = new SerialStringGenerator(DefaultFormat);
		public int MaxSerialNumber { get; set; } = 1000;
		public Func<object, IRepository, string> GetName { get; set; } = DefaultGetName;

		public string Generate(string candidate, IContainerBase target)
		{
			return Generate(candidate, CreateNameSet(target));
		}

		public string Generate(string candidate, HashSet<string> names)
		{
			if (!names.Contains(candidate)) return candidate;
			for (var i = 2; i <= MaxSerialNumber; i++)
			{
				var result = SerialNameGenerator.Generate(candidate, i);
				if (!names.Contains(result)) return result;
			}
			// When every variant up to MaxSerialNumber is taken, the unchanged candidate is
			// returned, so the result can still collide.
			return candidate;
		}

		HashSet<string> CreateNameSet(IContainerBase target)
		{
			HashSet<string> result = new HashSet<string>();
			foreach (var item in target)
			{
				// Items that give no name add null to the set, so a null candidate counts as
				// taken.
				var name = GetName(item, target._Repository);
				result.Add(name);
			}
			return result;
		}
	}
}
