namespace SELDENO.QwlAnalyzer;

/// <summary>
/// Provides methods for querying the current state of QWL.
/// </summary>
public static class QwlConfig
{
    /// <summary>
    /// Returns true if the given configuration json has the exact format expected by the latest schema,
    /// ``false`` otherwise.
    /// </summary>
    /// <param name="configJson">``string`` representing configuration json</param>
    /// <returns>``bool``</returns>
    public static bool IsLatestSchema(string configJson)
    {
        // Pinned, zero-terminated UTF-8 copy of the input. It is freed only after the native call
        // has returned.
        var gcHandle = StringUtils.WriteUTF8CStr(configJson);
        try
        {
            return NativeMethods.IsLatestSchema(gcHandle.AddrOfPinnedObject());
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Returns true if the given config is an Analyzer configuration string, false if a
    /// Rewriter configuration.
    /// </summary>
    /// <param name="configJson">The configuration string to test.</param>
    /// <returns>
    /// ``true`` if an Analyzer configuration string, ``false`` if a Rewriter one.
    /// </returns>
    public static bool IsSeldenoConfiguration(string configJson)
    {
        // Same buffer rule as IsLatestSchema: the native side reads the bytes only during the
        // call.
        var gcHandle = StringUtils.WriteUTF8CStr(configJson);
        try
        {
            return NativeMethods.IsSeldenoConfiguration(gcHandle.AddrOfPinnedObject());
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Returns the latest schema version string.
    /// </summary>
    public static string GetLatestSchemaVersion()
    {
        // The version text is copied out before the using drops the native string.
        using var r = NativeMethods.GetLatestSchemaVersion();
        return r.ToString();
    }

    /// <summary>
    /// Returns true if the given configuration json has a format of a supported schema,
    /// ``false`` otherwise.
    /// </summary>
    /// <param name="configJson">``string`` representing configuration json</param>
    /// <returns>``bool``</returns>
    public static bool IsSupportedSchema(string configJson)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(configJson);
        try
        {
            return NativeMethods.IsSupportedSchema(gcHandle.AddrOfPinnedObject());
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Takes a ``string`` representing configuration json and emits a the same configuration with latest
    /// schema version. If the provided configuration already has latest schema version, it is returned.
    /// </summary>
    /// <param name="configJson">``string`` representing configuration json</param>
    /// <returns>``string`` representing the converted configuration</returns>
    public static string ConvertToLatest(string configJson)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(configJson);
        try
        {
            // The converted text is copied to a managed string before r is dropped. The pinned
            // input is freed after that.
            using var r = NativeMethods.ConvertToLatest(gcHandle.AddrOfPinnedObject());
            return r.ToString();
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Returns a ``string`` array containing all SELDENO configurations for the corresponding versioned
    /// schema.
    /// </summary>
    public static string[] GetSeldenoConfigsForVersion(string version)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(version);
        try
        {
            using var r = NativeMethods.GetSeldenoConfigsForVersion(gcHandle.AddrOfPinnedObject());
            // The reply is parsed as a JSON array of strings while the native buffer is still
            // alive.
            return r.DeserializeObject<string[]>();
        }
        finally
        {
            gcHandle.Free();
        }
    }

}
