using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

[assembly: AssemblyCompany(""), AssemblyConfiguration(""), AssemblyDescription(""), AssemblyFileVersion("1.0.0.0"), AssemblyInformationalVersion("6.1.5059.5966"), AssemblyProduct(""), AssemblyVersion("6.1.5059.5966")]
