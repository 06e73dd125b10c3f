using System.Runtime.CompilerServices;
using Daldevel.Launcher.DependencyServices;

// The dependency service builds the services declared in this assembly.
[assembly: DependencyServicesAssembly]
[assembly: InternalsVisibleTo("Daldevel.Tests")]
