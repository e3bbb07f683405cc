using System.Reflection;

// AboutBox と更新確認 (Application.ProductVersion) が読むアセンブリ情報
[assembly: AssemblyTitle("Tilt-Shift Studio")]
[assembly: AssemblyDescription("Tilt-Shift Studio")]
[assembly: AssemblyCompany("Quarovan")]
[assembly: AssemblyProduct("Tilt-Shift Studio")]
[assembly: AssemblyCopyright("Copyright © Quarovan")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
