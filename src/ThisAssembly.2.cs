using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Assembly metadata about the build that produced it.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The value of the MSBuild Configuration property.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "1.0.2.11369";

    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "1.0.2-beta+2c69571331";

    /// <summary>
    /// The value of the MSBuild AssemblyName property.
    /// </summary>
    internal const string AssemblyName = "Resto.Front.Api.ZenvoRia";

    /// <summary>
    /// The value of the MSBuild AssemblyTitle property.
    /// </summary>
    internal const string AssemblyTitle = "Resto.Front.Api.ZenvoRia";

    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "1.0.0.0";

    /// <summary>
    /// The SHA-1 hash of the git commit HEAD.
    /// </summary>
    internal const string GitCommitId = "2c695713312dfe925ab75ae76a036304ee28bfa9";

    /// <summary>
    /// Whether the build's version would be considered a prerelease.
    /// </summary>
    internal const bool IsPrerelease = true;

    /// <summary>
    /// Whether the build's version would be considered a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The value of the MSBuild RootNamespace property.
    /// </summary>
    internal const string RootNamespace = "Resto.Front.Api.ZenvoRia";

    /// <summary>
    /// The UTC date the build's HEAD commit was authored.
    /// </summary>
    internal static readonly DateTime GitCommitAuthorDate = new DateTime(639130511260000000L, DateTimeKind.Utc);

    /// <summary>
    /// The UTC date the build's HEAD commit was committed.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(639130511260000000L, DateTimeKind.Utc);
}
