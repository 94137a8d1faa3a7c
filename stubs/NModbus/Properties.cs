// Stand-in for NModbus (package not served here): lets the tests check the RTU framing.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZenreVex.Tests")]
