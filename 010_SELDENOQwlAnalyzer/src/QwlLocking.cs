/*
 * Wraps the native locking calls. Each native string is copied into a managed string and then
 * freed by `using`. `Unlock` passes the response code as a pinned, null-terminated UTF-8 buffer.
 */
namespace SELDENO.QwlAnalyzer;

using System;

public static class QwlLocking
{
    public static string QtsKeyFingerprint()
    {
        using var r = NativeMethods.QtsKeyFingerprint();
        return r.ToString();
    }

    public static string CloudKeyFingerprint()
    {
        using var r = NativeMethods.CloudKeyFingerprint();
        return r.ToString();
    }

    public static string ChallengeCode()
    {
        using var r = NativeMethods.ChallengeCode();
        return r.ToString();
    }

    public static void Unlock(string responseCode)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(responseCode);
        try
        {
            string err;
            using (var r = NativeMethods.Unlock(gcHandle.AddrOfPinnedObject()))
            {
                // The text is copied before the block ends, so the native buffer is freed before
                // any throw.
                err = r.ToString();
            }
            // An empty string means the unlock succeeded. Any other text is the error message.
            if (!String.IsNullOrEmpty(err))
            {
                throw new QwlException(new QwlError() { Code = EErrorCode.Other, Message = err });
            }
        }
        finally
        {
            gcHandle.Free();
        }
    }
}
