using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("USHistoryFlashcards")]
[assembly: AssemblyDescription("A flash-card designer and study tool")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("USHistoryFlashcards")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: Guid("5d3c1a52-8f7e-4b8e-9a57-2a6f1c0e4b13")]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
