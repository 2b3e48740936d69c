namespace SELDENO.QwlAnalyzer;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

/// <summary>
/// Owns one native document pipeline, known by the handle the engine returned. Every call below
/// passes that handle back. Dispose to release it.
/// </summary>
public sealed class DocPipeline : IDisposable
{
    private readonly DocHandle _docHandle; // 32bit integer key

    public DocPipeline(string configJson, IOMode ioMode, Features featureFlags)
    {
        // The config is written as a pinned, zero-terminated UTF-8 buffer. It must stay pinned
        // until the native call returns, so it is freed in finally.
        var gcHandle = StringUtils.WriteUTF8CStr(configJson);
        try
        {
            using var r = NativeMethods.CreateDocPipe(
                gcHandle.AddrOfPinnedObject(),
                (int)ioMode,
                (int)featureFlags);

            // Throws before the handle is stored, so a failed create leaves _docHandle at its
            // default.
            r.HandleErrors();
            _docHandle = r.Handle;
        }
        finally
        {
            gcHandle.Free();
        }
    }

    public void ExecuteCmds(string changeJson)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(changeJson);
        try
        {
            using var r = NativeMethods.ExecuteCmds(_docHandle, gcHandle.AddrOfPinnedObject());

            r.HandleErrors();
        }
        finally
        {
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Runs document Requirement quality analysis.
    /// </summary>
    /// <returns>A `JsonNode` containing analysis results.</returns>
    public JsonNode QualityAnalysis()
    {
        using var r = NativeMethods.QualityAnalysis(_docHandle);

        r.HandleErrors();
        // The node is built from the native bytes before the using drops them, so the result owns
        // its data.
        return r.Data.DeserializeToNode();
    }

    /// <summary>
    /// Runs document Requirement quality analysis.
    /// </summary>
    /// <returns>
    /// A stream containing JSON analysis results.
    /// This is provided as a convenience if you do not yet want to deserialize
    /// because you just need to hold onto the data.
    /// </returns>
    public Stream QualityAnalysisStream()
    {
        // This is not a using declaration on purpose. A using variable is read-only, so IntoStream
        // would clear a copy of Data, and the Dispose in finally would free bytes the returned
        // stream still reads. Here IntoStream clears r.Data itself, so Dispose frees nothing and
        // the stream owns the buffer.
        var r = NativeMethods.QualityAnalysis(_docHandle);
        try
        {
            r.HandleErrors();
            return r.Data.IntoStream();
        }
        finally
        {
            r.Dispose();
        }
    }

    public JsonNode SimilarityAnalysis()
    {
        using var r = NativeMethods.SimilarityAnalysis(_docHandle);

        r.HandleErrors();
        return r.Data.DeserializeToNode();
    }

    public Stream SimilarityAnalysisStream()
    {
        var r = NativeMethods.SimilarityAnalysis(_docHandle);
        try
        {
            r.HandleErrors();
            return r.Data.IntoStream();
        }
        finally
        {
            r.Dispose();
        }
    }

    public JsonNode UnitAnalysis()
    {
        using var r = NativeMethods.UnitAnalysis(_docHandle);

        r.HandleErrors();
        return r.Data.DeserializeToNode();
    }

    public Stream UnitAnalysisStream()
    {
        var r = NativeMethods.UnitAnalysis(_docHandle);
        try
        {
            r.HandleErrors();
            return r.Data.IntoStream();
        }
        finally
        {
            r.Dispose();
        }
    }

    public JsonNode TermAnalysis()
    {
        using var r = NativeMethods.TermAnalysis(_docHandle);

        r.HandleErrors();
        return r.Data.DeserializeToNode();
    }

    public Stream TermAnalysisStream()
    {
        var r = NativeMethods.TermAnalysis(_docHandle);
        try
        {
            r.HandleErrors();
            return r.Data.IntoStream();
        }
        finally
        {
            r.Dispose();
        }
    }

    public string Report(string metaDataJson)
    {
        var gcHandle = StringUtils.WriteUTF8CStr(metaDataJson);
        try
        {
            using var r = NativeMethods.Report(
                _docHandle,
                gcHandle.AddrOfPinnedObject());

            r.HandleErrors();
            // Copies into a managed string before the native buffer is dropped.
            return r.Data.ToString();
        }
        finally
        {
            gcHandle.Free();
        }
    }

    public Dictionary<Guid, RewriterData> RewriterRequirementData()
    {
        using var r = NativeMethods.RewriterRequirementData(_docHandle);

        r.HandleErrors();
        return r.Data.DeserializeObject<Dictionary<Guid, RewriterData>>();
    }

    public RewriterConfigData RewriterConfigData()
    {
        using var r = NativeMethods.RewriterConfigData(_docHandle);

        r.HandleErrors();
        return r.Data.DeserializeObject<RewriterConfigData>();
    }

    private bool disposedValue;

    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // Runs the same native release from Dispose or the finalizer. disposedValue makes
            // repeat calls do nothing.
            NativeMethods.DestroyDocPipe(_docHandle);
            disposedValue = true;
        }
    }

    ~DocPipeline()
    {
        Dispose(disposing: false);
    }

    /// <summary>
    /// The ideal use of this object is within a using statement:
    /// ``using(var dp = new DocPipeline())`` so that the memory will be
    /// properly disposed after use. If you do not use a using you are
    /// stuck with finalizers, which may or may not get called in a timely manner.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        // The handle is already released, so the finalizer must not release it again.
        GC.SuppressFinalize(this);
    }
}
