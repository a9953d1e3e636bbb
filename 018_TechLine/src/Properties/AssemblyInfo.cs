// The chart logic that needs no WPF type (TechFunc) is tested from the Tests assembly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
