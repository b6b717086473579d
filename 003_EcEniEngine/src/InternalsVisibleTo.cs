// The tests reach the engine's internal ESI information model.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
