// The tests host the provider's controllers and certificate handler, which are built through internal constructors.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.Tests")]
