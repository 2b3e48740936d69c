/*
 * Lists the locations a user can visit and a contract for reporting moves between them, each move
 * optionally carrying string details.
 */
using System;
using System.Collections.Generic;

namespace BrataTo.Telemetry
{
    public enum NavigationLocation
    {
        /// <summary>
        /// None is zero, so an unassigned NavigationLocation reads as None.
        /// </summary>
        None = 0,
        Marking,
        Quality,
        Similarity,
        TermConsistency,
        TermConsistencyDetails,
        UnitConsistency,
        Report,
        Export,
        Authentication,
        Help,
        Configuration,
        DeleteConfiguration,
        PublishConfiguration,
        AfterAutoFind,
        Home,
    }

    public interface ITracksNavigation
    {
        void NavigateTo(NavigationLocation location, IDictionary<string, string> details = null);

        /// <summary>
        /// The returned IDisposable lets a caller scope a modal visit with a using block.
        /// </summary>
        IDisposable BeginModalNavigation(NavigationLocation location, IDictionary<string, string> details = null);

        void Reset();
    }
}
