// The version 011 references (see the csproj: the identity of WPF's PresentationFramework).
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]
