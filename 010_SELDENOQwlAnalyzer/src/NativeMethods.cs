namespace SELDENO.QwlAnalyzer;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke bindings to the native engine. Every RustString or NativeApiResult returned owns native
/// memory, which must go back through DropStr via Dispose.
/// </summary>
internal static class NativeMethods
{
    private const string LIBRARY_NAME = "qwl_analyzer";

    [DllImport(LIBRARY_NAME, EntryPoint = "create_doc_pipe")]
    public static extern NativeApiResult CreateDocPipe(nint configJsonPtr, int ioMode, int featureFlags);

    [DllImport(LIBRARY_NAME, EntryPoint = "destroy_doc_pipe")]
    public static extern NativeApiResult DestroyDocPipe(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "execute_cmds")]
    public static extern NativeApiResult ExecuteCmds(DocHandle docHandle, nint changeJsonPtr);

    [DllImport(LIBRARY_NAME, EntryPoint = "quality_analysis")]
    public static extern NativeApiResult QualityAnalysis(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "similarity_analysis")]
    public static extern NativeApiResult SimilarityAnalysis(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "unit_analysis")]
    public static extern NativeApiResult UnitAnalysis(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "term_analysis")]
    public static extern NativeApiResult TermAnalysis(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "report")]
    public static extern NativeApiResult Report(DocHandle docHandle, nint metaDataJson);

    [DllImport(LIBRARY_NAME, EntryPoint = "rewriter_requirement_data")]
    public static extern NativeApiResult RewriterRequirementData(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "rewriter_config_data")]
    public static extern NativeApiResult RewriterConfigData(DocHandle docHandle);

    [DllImport(LIBRARY_NAME, EntryPoint = "qts_key_fingerprint")]
    public static extern RustString QtsKeyFingerprint();

    [DllImport(LIBRARY_NAME, EntryPoint = "cloud_key_fingerprint")]
    public static extern RustString CloudKeyFingerprint();

    [DllImport(LIBRARY_NAME, EntryPoint = "challenge_code")]
    public static extern RustString ChallengeCode();

    [DllImport(LIBRARY_NAME, EntryPoint = "unlock")]
    public static extern RustString Unlock(nint responseCode);

    /// <summary>
    /// bool uses the default marshaling, a 4-byte Win32 BOOL, so the native side must return a
    /// 32-bit value.
    /// </summary>
    [DllImport(LIBRARY_NAME, EntryPoint = "is_latest_schema")]
    public static extern bool IsLatestSchema(nint config_json);

    [DllImport(LIBRARY_NAME, EntryPoint = "is_seldeno_configuration")]
    public static extern bool IsSeldenoConfiguration(nint config_json);

    [DllImport(LIBRARY_NAME, EntryPoint = "get_latest_schema_version")]
    public static extern RustString GetLatestSchemaVersion();

    [DllImport(LIBRARY_NAME, EntryPoint = "is_supported_schema")]
    public static extern bool IsSupportedSchema(nint config_json);

    [DllImport(LIBRARY_NAME, EntryPoint = "convert_to_latest")]
    public static extern RustString ConvertToLatest(nint config_json);

    [DllImport(LIBRARY_NAME, EntryPoint = "get_seldeno_configs_for_version")]
    public static extern RustString GetSeldenoConfigsForVersion(nint version);

    /// <summary>
    /// len and capacity must be the exact values the engine returned with the pointer.
    /// </summary>
    [DllImport(LIBRARY_NAME, EntryPoint = "drop_str")]
    public static extern void DropStr(nint str, uint len, uint capacity);


    [DllImport("kernel32.dll")]
    private static extern IntPtr LoadLibrary(string path);

    [DllImport("kernel32.dll")]
    private static extern bool FreeLibrary(IntPtr hLibModule);

    // When we statically link, we need to be able to find the DLL files that we also deployed
    // to the same RID directory here. Using static constructor logic allows us to lazy-load them
    // only when NativeMethods are used; consumers that never use them are not
    // affected by this dependency logic at all.
    //
    // We manually call LoadLibrary on the native methods to be sure that they will exist as we expect
    // (in the case of libraries with dependencies that are dynamically loaded, it is important that
    // all libraries are loaded from the same lib directory since dlls may differ between platforms).
    // We free the library when the AppDomain is shut down to allow builds for multiple RIDs to exist
    // at once (there would be file locks otherwise when running tests).
    static NativeMethods()
    {
        // CodeBase is a file URI; LocalPath turns it into a filesystem path for the assembly.
        var uri = new Uri(typeof(NativeMethods).Assembly.CodeBase);
        var dllDirectory = System.IO.Path.GetDirectoryName(uri.LocalPath);

        // Backslash paths and kernel32 tie this loader to Windows. The folder must match the
        // process bitness, or the DLL will not load.
        var libraryFolder = Environment.Is64BitProcess ? "runtimes\\win-x64\\native" : "runtimes\\win-x86\\native";
        var libPath = System.IO.Path.Combine(dllDirectory, libraryFolder, LIBRARY_NAME);

        // With no extension given, LoadLibrary appends ".dll". Once this module is loaded, later
        // DllImport calls by the same name bind to it.
        _libHandle = LoadLibrary(libPath);
        // A throw here becomes a TypeInitializationException, and every later use of NativeMethods
        // fails the same way.
        if (_libHandle == IntPtr.Zero) { throw new DllNotFoundException(libPath); }

        AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
    }

    private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
    {
        // Unsubscribed first, so the handler runs at most once.
        AppDomain.CurrentDomain.DomainUnload -= CurrentDomain_DomainUnload;
        if (_libHandle != IntPtr.Zero)
        {
            FreeLibrary(_libHandle);
            _libHandle = IntPtr.Zero;
        }
    }

    private static IntPtr _libHandle;
}
