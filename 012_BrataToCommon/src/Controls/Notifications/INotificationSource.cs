/*
 * Asynchronously supplies a read-only list of notices to whatever consumes this source.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataTo.Common.Controls.Notifications
{
    public interface INotificationSource
    {
        Task<IReadOnlyList<Notice>> GetNoticesAsync();
    }
}
