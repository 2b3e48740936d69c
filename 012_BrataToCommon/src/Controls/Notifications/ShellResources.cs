using System;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>Reads the notifications shell and the bundled notice list out of this build's assembly.</summary>
    internal static class ShellResources
    {
        public const string RESOURCE_PREFIX = "BrataTo.Common.Notifications.Shell.";
        public const string BUNDLED_NOTICES = "bundled-notifications.json";
        public const string CONFIG = "notifications.config.json";

        /// <summary>The page itself. Everything else is data.</summary>
        public static readonly string[] PAGE_FILES =
        {
            "index.html",
            "shell.js",
            "shell.css",
        };

        public static string ReadText(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using var stream = assembly.GetManifestResourceStream(RESOURCE_PREFIX + name)
                ?? throw new InvalidOperationException($"Embedded resource {RESOURCE_PREFIX}{name} not found");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>Inlines the payload into the page, for the default browser fallback.</summary>
        public static string InlinePayload(string html, ShellPayload payload)
        {
            // Escaping '<' keeps a notice containing "</script>" from closing the script block
            // early; the JSON stays valid.
            var json = JsonSerializer.Serialize(payload).Replace("<", "\\u003c");
            // Only the first "</body>" needs to exist; without one the page is returned with no
            // payload.
            return html.Replace("</body>", $"<script type=\"application/json\" id=\"qn-payload\">{json}</script>\n</body>");
        }
    }
}
