using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ZALDEDEX {
	/// <summary>
	/// Reflection and conversion helpers of the I/O framework.
	/// </summary>
	public static class Util {
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// All types of the loaded assemblies that pass the filter. Assemblies whose types
		/// cannot all be loaded give the ones that can.
		/// </summary>
		public static Type[] GetTypes(Func<Type, bool> filter) {
			var result = new List<Type>();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (assembly.IsDynamic) continue;
				Type[] types;
				try {
					types = assembly.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where(t => t != null).ToArray();
				} catch (Exception) {
					continue;
				}
				foreach (var t in types) {
					try {
						if (filter(t)) result.Add(t);
					} catch (Exception) {
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// All subclasses of baseType (not baseType itself) in the loaded assemblies that pass the filter.
		/// </summary>
		public static Type[] GetSubclassesOf(Type baseType, Func<Type, bool> filter) {
			return GetTypes(t => t.IsSubclassOf(baseType) && filter(t));
		}

		/// <summary>
		/// Sets public properties from a query string "?Name=value&amp;Name2=value2" (leading '?'
		/// optional, names case-insensitive, values URL-decoded and converted by <see cref="ChangeType"/>).
		/// </summary>
		/// <exception cref="ArgumentException">A named property doesn't exist or can't be written.</exception>
		public static void SetProperties(object obj, string query) {
			if (string.IsNullOrEmpty(query)) return;
			if (query[0] == '?') query = query.Substring(1);
			foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
				int n = part.IndexOf('=');
				var name = Uri.UnescapeDataString(n < 0 ? part : part.Substring(0, n));
				var value = n < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(n + 1).Replace('+', ' '));
				var prop = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (prop == null || !prop.CanWrite || prop.GetSetMethod() == null) {
					throw new ArgumentException($"{obj.GetType().Name} has no settable property \"{name}\"");
				}
				prop.SetValue(obj, ChangeType(value, prop.PropertyType), null);
			}
		}

		/// <summary>
		/// Converts a text to the given type with the invariant culture. Enums by name or number,
		/// booleans also from "1"/"0".
		/// </summary>
		/// <exception cref="FormatException">The text doesn't fit the type.</exception>
		public static object ChangeType(string value, Type type) {
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) {
				if (string.IsNullOrEmpty(value)) return null;
				type = underlying;
			}
			if (type == typeof(string)) return value;
			if (type.IsEnum) return Enum.Parse(type, value.Trim(), true);
			if (type == typeof(bool)) {
				var v = value.Trim();
				if (v == "1") return true;
				if (v == "0") return false;
				return bool.Parse(v);
			}
			try {
				if (Type.GetTypeCode(type) == TypeCode.Object) {
					var converter = TypeDescriptor.GetConverter(type);
					return converter.ConvertFromInvariantString(value);
				}
				return Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
			} catch (OverflowException) {
				throw;
			} catch (FormatException) {
				throw;
			} catch (Exception e) {
				throw new FormatException($"Can't convert \"{value}\" to {type.Name}: {e.Message}", e);
			}
		}

		/// <summary>
		/// Reads the probing paths (&lt;probing privatePath="a;b"/&gt;) of the application's
		/// configuration file, adds those folders to PATH (for native libraries) and resolves
		/// assemblies from them.
		/// </summary>
		public static void AddPathAndProbingFromConfig() {
			var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile)) return;
			var baseDir = AppDomain.CurrentDomain.BaseDirectory;
			var doc = new XmlDocument();
			doc.Load(configFile);
			var dirs = new List<string>();
			foreach (XmlNode node in doc.GetElementsByTagName("probing", "urn:schemas-microsoft-com:asm.v1")) {
				var privatePath = node.Attributes?["privatePath"]?.Value;
				if (string.IsNullOrEmpty(privatePath)) continue;
				foreach (var p in privatePath.Split(';').Where(p => p.Trim().Length > 0)) {
					dirs.Add(Path.GetFullPath(Path.Combine(baseDir, p.Trim())));
				}
			}
			if (dirs.Count == 0) return;
			Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator.ToString(), dirs) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) => {
				var name = new AssemblyName(e.Name).Name + ".dll";
				foreach (var d in dirs) {
					var f = Path.Combine(d, name);
					if (File.Exists(f)) return Assembly.LoadFrom(f);
				}
				return null;
			};
			Log.Debug("Probing paths: " + string.Join(";", dirs));
		}
	}
}
