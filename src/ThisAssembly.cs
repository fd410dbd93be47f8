[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.8.118.27059")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly {
    /// <summary>
    /// The version number for this assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "2.1.116.34622";

    /// <summary>
    /// The assembly configuration used to build this assembly.
    /// This is the value of the Configuration MSBuild property.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The assembly informational version for this assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.1.116+873e892e7a";

    /// <summary>
    /// The file name of the assembly (without file extension).
    /// </summary>
    internal const string AssemblyName = "Brarovo.Front.Api.CheckBoxCashRegisterUA";

    /// <summary>
    /// The unqualified file name of the assembly (without file extension).
    /// </summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.CheckBoxCashRegisterUA";

    /// <summary>
    /// The version number for this assembly.
    /// </summary>
    internal const string AssemblyVersion = "2.1.116.34622";

    #region Git metadata
    /// <summary>
    /// The Git commit ID for the built source code.
    /// </summary>
    internal const string GitCommitId = "873e892e7a204afdfdf8ae0ed09dc91595e1fdef";

    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639281840810000000, System.DateTimeKind.Utc);

    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639281840810000000, System.DateTimeKind.Utc);

    internal const bool IsPublicRelease = true;

    internal const bool IsPrerelease = false;
    #endregion

    /// <summary>
    /// The root namespace of this project.
    /// </summary>
    internal const string RootNamespace = "Brarovo.Front.Api.CheckBoxCashRegisterUA";
}
