/*
 * Checks a browser executable name against a fixed list of four allowed names.
 */
using System.Collections.Generic;

namespace BrataTo.Analysis.AnalysisArtifacts;

public static class SupportedBrowsersUtil
{
    private static List<string> _supportedBrowserExecutableNames = new()
    {
        // Google Chrome
        "chrome.exe",
        // MS Edge
        "msedge.exe",
        // Brave Browser
        "brave.exe",
        // Vivaldi Browser
        "vivaldi.exe"
    };

    public static bool IsBrowserSupported(string browserExecutableName)
    {
        // The match is exact and case-sensitive. A full path or "Chrome.exe" returns false.
        return _supportedBrowserExecutableNames.Contains(browserExecutableName);
    }
}
