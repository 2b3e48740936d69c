using Newtonsoft.Json;

namespace SELDENO.QwlAnalyzer
{
    /// <summary>
    /// Qwl Config functions
    /// </summary>
    public static class QwlConfig
    {
        /// <summary>
        /// Returns 'true' if schema for configuration is the latest, otherwise false
        /// </summary>
        /// <param name="configJson">Qwl Configuration string in json</param>
        public static bool IsLatestSchema(string configJson)
        {
            // The buffer is pinned and holds a NUL-terminated UTF-8 copy of configJson, so its
            // address stays valid while native code reads it; Free in finally releases the pin
            // even when the call throws.
            var bufConfigJson = StringUtils.WriteUTF8CStr(configJson);
            try
            {
                return NativeMethods.IsLatestSchema(bufConfigJson.AddrOfPinnedObject());
            }
            finally
            {
                bufConfigJson.Free();
            }
        }

        /// <summary>
        /// Returns 'true' if configJson is in SELDENO format, otherwise false
        /// </summary>
        /// <param name="configJson">Qwl Configuration string in json</param>
        public static bool IsSeldenoConfiguration(string configJson)
        {
            var bufConfigJson = StringUtils.WriteUTF8CStr(configJson);
            try
            {
                return NativeMethods.IsSeldenoConfiguration(bufConfigJson.AddrOfPinnedObject());
            }
            finally
            {
                bufConfigJson.Free();
            }
        }

        /// <summary>
        /// Returns latest schema format version
        /// </summary>
        /// <returns>Latest schema version</returns>
        public static string GetLatestSchemaVersion()
        {
            // The returned string is owned by the native side: it is copied into a managed string
            // first and only then handed back through DropStr, so it is never freed twice or
            // leaked.
            var buf = NativeMethods.GetLatestSchemaVersion();
            try
            {
                return StringUtils.ConvertUTF8CStrToString(buf);
            }
            finally
            {
                NativeMethods.DropStr(buf);
            }
        }

        /// <summary>
        /// Returns 'true' if format of configJson is less than latest config schema, otherwise false
        /// </summary>
        /// <param name="configJson">Qwl Configuration string in json</param>
        public static bool IsSupportedSchema(string configJson)
        {
            var bufConfigJson = StringUtils.WriteUTF8CStr(configJson);
            try
            {
                return NativeMethods.IsSupportedSchema(bufConfigJson.AddrOfPinnedObject());
            }
            finally
            {
                bufConfigJson.Free();
            }
        }

        /// <summary>
        /// Converts passed Configuration to the latest schema
        /// </summary>
        /// <param name="configJson"></param>
        /// <returns>Converted config in json to be latest</returns>
        public static string ConvertToLatest(string configJson)
        {
            // Two resources nest here: the input pin is released last, after the native result has
            // been copied and dropped, so the input stays pinned for the whole native call.
            var bufConfigJson = StringUtils.WriteUTF8CStr(configJson);
            try
            {
                var buf = NativeMethods.ConvertToLatest(bufConfigJson.AddrOfPinnedObject());
                try
                {
                    return StringUtils.ConvertUTF8CStrToString(buf);
                }
                finally
                {
                    // DropStr runs even if decoding throws, so a failed conversion does not leak
                    // the native result.
                    NativeMethods.DropStr(buf);
                }
            }
            finally
            {
                bufConfigJson.Free();
            }
        }

        /// <summary>
        /// Returns list of SELDENO configuration that suits passed
        /// </summary>
        /// <param name="version">SELDENO version e.g "1.0"</param>
        /// <returns>Qwl Configuration strings in json</returns>
        public static string[] GetSeldenoConfigsForVersion(string version)
        {
            // The version is passed as text, for example "1.0", in the same pinned UTF-8 form as
            // the configuration strings.
            var bufVersion = StringUtils.WriteUTF8CStr(version);
            try
            {
                var buf = NativeMethods.GetSeldenoConfigsForVersion(bufVersion.AddrOfPinnedObject());
                try
                {
                    // The native result is a JSON array of configuration strings; it is decoded to
                    // text and then deserialized, and it must be copied before DropStr releases it
                    // below.
                    return JsonConvert.DeserializeObject<string[]>(StringUtils.ConvertUTF8CStrToString(buf));
                }
                finally
                {
                    NativeMethods.DropStr(buf);
                }
            }
            finally
            {
                bufVersion.Free();
            }
        }
    }
}
