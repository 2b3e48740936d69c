/*
 * Flag bits for an accessible object's state; they can be combined, and a single bit can be passed
 * to GetStateText to get its display name.
 */
using System;

namespace BrataTo.Common.Utils
{
    /// <summary>MSAA object state bits (oleacc STATE_SYSTEM_*).</summary>
    [Flags]
    public enum MSAAStateConstants
    {
        STATE_SYSTEM_UNAVAILABLE = 0x00000001,
        STATE_SYSTEM_INVISIBLE = 0x00008000,
        STATE_SYSTEM_SIZEABLE = 0x00020000,
        STATE_SYSTEM_MOVEABLE = 0x00040000,
        STATE_SYSTEM_FOCUSABLE = 0x00100000,
        STATE_SYSTEM_HASPOPUP = 0x40000000
    }
}
