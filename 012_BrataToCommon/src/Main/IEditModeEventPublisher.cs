using System;

namespace BrataTo.Common.Main
{
    /// <summary>Tells when the host enters and leaves cell edit mode.</summary>
    public interface IEditModeEventPublisher
    {
        event EventHandler EditModeOn;
        event EventHandler EditModeOff;
    }
}
