/*
 * Raised for any native error that has no more specific exception.
 */
namespace SELDENO.QwlAnalyzer;

using System;

public class QwlException : Exception
{
    internal QwlException(QwlError qwlError) : base(qwlError.Message)
    {
    }
}
