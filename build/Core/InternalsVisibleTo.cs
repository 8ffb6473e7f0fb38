// The tests reach the library's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Zalsabex.Tests")]
