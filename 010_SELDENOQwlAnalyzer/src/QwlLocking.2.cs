namespace SELDENO.QwlAnalyzer
{
    /// <summary>
    /// Functions for Qwil license locking management.
    /// 
    /// Workflow of locking manager.
    /// 
    /// First need call ChallengeCode() that returns ChallengeCode to be shown for user.
    /// 
    /// Also need call QtsKeyFingerprint() and CloudKeyFingerprint() to obtain respectivelty QTS and Cloud keys fingerprints that 
    /// should be also shown for to user.
    /// 
    /// User should get three lines: ChallengeCode, QtsKeyFingerprint, CloudKeyFingerprint and pass to Seldeno licensing server that gets ResposneCode.
    /// 
    /// User should pass the ResponseCode by any convenient way to Unlock() function that will verify ResponseCode and unlock access to Qwl functions.
    /// </summary>
    public static class QwlLocking
    {
        /// <summary>
        /// Gets fingerprint for QTS key
        /// </summary>
        public static string QtsKeyFingerprint()
        {
            // The fingerprint is copied into managed memory before DropStr frees the native
            // buffer, so the returned string outlives the native allocation.
            var ret = NativeMethods.QtsKeyFingerprint();
            try
            {
                return StringUtils.ConvertUTF8CStrToString(ret);
            }
            finally
            {
                NativeMethods.DropStr(ret);
            }
        }

        /// <summary>
        /// Gets fingerprint for Cloud key
        /// </summary>
        public static string CloudKeyFingerprint()
        {
            var ret = NativeMethods.CloudKeyFingerprint();
            try
            {
                return StringUtils.ConvertUTF8CStrToString(ret);
            }
            finally
            {
                NativeMethods.DropStr(ret);
            }
        }

        /// <summary>
        /// Gets challenge code which possible to convert to license response code
        /// </summary>
        public static string ChallengeCode()
        {
            // The challenge code is shown to the user together with both key fingerprints; the
            // licensing server needs all three to issue the response code passed to Unlock.
            var ret = NativeMethods.ChallengeCode();
            try
            {
                return StringUtils.ConvertUTF8CStrToString(ret);
            }
            finally
            {
                NativeMethods.DropStr(ret);
            }
        }

        /// <summary>
        /// Unlocks with application with responseCode.
        /// </summary>
        /// <param name="responseCode">Response code given by Seldeno licensing server empon sending challange code, QTS and cloud fingerprint</param>
        public static void Unlock(string responseCode)
        {
            var bufResponseCode = StringUtils.WriteUTF8CStr(responseCode);
            try
            {
                // Unlock reports failure through a returned string instead of a status value: an
                // empty or null-valued result means success, any other text is the error message.
                var ret = NativeMethods.Unlock(bufResponseCode.AddrOfPinnedObject());
                try
                {
                    var err = StringUtils.ConvertUTF8CStrToString(ret);
                    if (!string.IsNullOrEmpty(err))
                    {
                        // Every native unlock failure is reported with the Other code, because
                        // only message text comes back from the native side.
                        throw new QwlException(new QwlError
                        {
                            Code = EErrorCode.Other,
                            Message = err,
                        });
                    }
                }
                finally
                {
                    // The error string is released in finally, so it is dropped both on success
                    // and after the exception above has been thrown.
                    NativeMethods.DropStr(ret);
                }
            }
            finally
            {
                bufResponseCode.Free();
            }
        }
    }
}
