#pragma warning disable
#define IsPublicRelease
using System;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
internal static class ThisAssembly
{
    internal const string AssemblyVersion = "1.0.0.0";
    internal const string AssemblyFileVersion = "1.0.11.3067";
    internal const string AssemblyInformationalVersion = "1.0.11+0bfb3e8da2";
    internal const string AssemblyName = "Resto.Front.Api.ZenvoRia";
    internal const string AssemblyTitle = "Resto.Front.Api.ZenvoRia";
    internal const string AssemblyConfiguration = "Release";
    internal const string RootNamespace = "Resto.Front.Api.ZenvoRia";
    internal const string GitCommitId = "0bfb3e8da2cd63ae390e620e44f058f15d36d2d6";
    /// <summary>
    /// Built from a raw tick count with Utc kind, so it carries no local-time offset;
    /// GitCommitAuthorDate uses the same tick value.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639295124720000000L, global::System.DateTimeKind.Utc);
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639295124720000000L, global::System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
}
#pragma warning restore
