/*
 * Mirrors the result struct returned by each document pipeline call. The fields must stay in the
 * native order. `HandleErrors` turns a failed status into an exception, and `Dispose` releases the
 * native string.
 */
namespace SELDENO.QwlAnalyzer;

using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

[StructLayout(LayoutKind.Sequential)]
internal struct NativeApiResult : IDisposable
{
    private Status _status;
    public DocHandle Handle;
    public RustString Data;

    public void HandleErrors()
    {
        // Any status other than `Ok` means `Data` holds a JSON error object, not a result.
        if (_status != Status.Ok)
        {
            var qwlError = Data.DeserializeObject<QwlError>();
            switch (qwlError.Code)
            {
                case EErrorCode.DuplicateTriggerWord:
                    throw new DuplicateTriggerException(qwlError);
                default:
                    throw new QwlException(qwlError);
            }
        }
    }

    public void Dispose()
    {
        Data.Dispose();
    }
}
