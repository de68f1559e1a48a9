using System.Runtime.CompilerServices;

// The tests reach the internal services of this assembly.
[assembly: InternalsVisibleTo("GARLEZO.Tests")]
