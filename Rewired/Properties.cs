using System.Runtime.CompilerServices;

// Tests start, tick and stop the library directly (ReInput.Initialize, Tick, Shutdown).
[assembly: InternalsVisibleTo("Tests")]
