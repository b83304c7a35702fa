using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fennofen.Tests")]
