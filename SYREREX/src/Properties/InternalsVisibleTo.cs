using System.Runtime.CompilerServices;

// The tests create the wrappers that only library code creates (internal constructors).
[assembly: InternalsVisibleTo("SYREREX.Tests")]
