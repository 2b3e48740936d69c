namespace SELDENO.QwlAnalyzer;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Layout must match the engine's string: pointer, 32-bit length, 32-bit capacity. Only DropStr may
/// free it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RustString : IDisposable
{
    private static readonly UTF8Encoding _rustEncoding = new UTF8Encoding(false);
    private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// A stream that owns its RustString and drops it when the stream is disposed.
    /// </summary>
    unsafe class RustStringReader : UnmanagedMemoryStream
    {
        RustString _rustString;
        public RustStringReader(RustString rustString) : base(
            (byte*)rustString._ptr.ToPointer(),
            rustString._len, rustString._capacity,
            FileAccess.Read)
        {
            _rustString = rustString;
        }
        protected override void Dispose(bool disposing)
        {
            _rustString.Dispose();
            base.Dispose(disposing);
        }
    }

    private IntPtr _ptr; // this should be a *mut void, it represents a rust type.
    private UInt32 _len;
    private UInt32 _capacity;

    /// <summary>
    /// Does not take ownership. The reader is valid only until this RustString is disposed.
    /// </summary>
    public unsafe TextReader ToReader()
    {
        var stream = new UnmanagedMemoryStream((byte*)_ptr.ToPointer(), _len, _capacity, FileAccess.Read);
        return new StreamReader(stream: stream, encoding: _rustEncoding, detectEncodingFromByteOrderMarks: false);
    }

    /// <summary>
    /// The returned stream does not free the native string pointer required by the
    /// rust code in the dll, so these DO need cleanup. You must wrap this value in a
    /// usage region (using statement) or manually call dispose at the appropriate point.
    /// </summary>
    public Stream IntoStream()
    {
        var rustStringReader = new RustStringReader(this);
        // Clearing this copy hands ownership to the reader, so a later Dispose here frees nothing.
        _ptr = IntPtr.Zero;
        _len = 0;
        _capacity = 0;
        return rustStringReader;
    }

    /// <summary>
    /// Used this to directly get the string data. You still need to call ``Dispose()``
    /// or you need to wrap this in a usage region.
    /// </summary>
    public unsafe override string ToString()
    {
        byte* s = (byte*)_ptr.ToPointer();
        // _len counts bytes, not characters. No terminator is read.
        return _rustEncoding.GetString(s, (int)_len);
    }

    public unsafe T DeserializeObject<T>()
    {
        var span = new Span<byte>(_ptr.ToPointer(), (int)_len);
        return JsonSerializer.Deserialize<T>(span, options: _jsonOptions);
    }

    public unsafe JsonNode DeserializeToNode()
    {
        var span = new ReadOnlySpan<byte>(_ptr.ToPointer(), (int)_len);
        return JsonNode.Parse(span);
    }

    public void Dispose()
    {
        // The zero check makes Dispose repeatable on this copy. Other copies of the struct still
        // hold the pointer and must not be disposed too.
        if (_ptr != IntPtr.Zero)
        {
            NativeMethods.DropStr(_ptr, _len, _capacity);
            _ptr = IntPtr.Zero;
            _len = 0;
            _capacity = 0;
        }
    }
}
