// The tests reach internal helpers (CyberSource signing, WHMCS mapping context) of the core library.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SelbeLix.Tests")]
