using System.Reflection;

namespace Tools.General.Reflection
{
    /// <summary>
    /// Product metadata read from the attributes of an assembly. A value whose attribute is
    /// missing is null.
    /// </summary>
    public class AssemblyMetadata
    {
        public AssemblyMetadata(Assembly assembly)
        {
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            Company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            // The informational version is the product version; without it the file version,
            // then the assembly version stand in (as Windows shows them).
            ProductVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                ?? assembly.GetName().Version?.ToString();
        }

        /// <summary>Metadata of the process's entry assembly, or null when there is none.</summary>
        public static AssemblyMetadata FromEntryAssembly()
        {
            var assembly = Assembly.GetEntryAssembly();
            return assembly == null ? null : new AssemblyMetadata(assembly);
        }

        public string Product { get; }

        public string ProductVersion { get; }

        public string Title { get; }

        public string Company { get; }
    }
}
