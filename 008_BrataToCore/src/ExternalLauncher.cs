/*
 * Opens files, folders or other shell targets, or shows an item selected in Windows Explorer, and
 * reports launch failures as false rather than throwing. TryOpen first asks the shell to open the
 * target and starts explorer.exe with the quoted target only if that throws. TryRevealInExplorer
 * goes straight to explorer.exe with its select switch. Both validate input first, so blank
 * strings and strings containing a quote throw ArgumentException instead of returning false.
 */
using log4net;
using System;

namespace BrataTo.Core
{
    public static class ExternalLauncher
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExternalLauncher));

        public static bool TryOpen(string target)
        {
            ValidateTarget(target, nameof(target));

            if (TryShellExecute(target))
            {
                return true;
            }

            return TryViaExplorer("\"" + target + "\"", target);
        }

        public static bool TryRevealInExplorer(string path)
        {
            ValidateTarget(path, nameof(path));

            return TryViaExplorer("/select,\"" + path + "\"", path);
        }

        private static void ValidateTarget(string target, string paramName)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                throw new ArgumentException("A target to open is required.", paramName);
            }

            // Targets are wrapped in double quotes for explorer.exe, so an embedded quote would
            // end the argument early and split it.
            if (target.IndexOf('"') >= 0)
            {
                throw new ArgumentException("A target cannot contain a double quote character.", paramName);
            }
        }

        private static bool TryShellExecute(string target)
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo(target)
                {
                    UseShellExecute = true,
                };

                // Disposing the returned Process releases only its handle; the launched program
                // keeps running and is not waited for. With shell execute, Start can return null,
                // which using accepts.
                using (System.Diagnostics.Process.Start(startInfo)) { }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Warn("ShellExecute of '" + target + "' failed (" + Describe(ex) + ");" +
                    " falling back to explorer.exe", ex);
                return false;
            }
        }

        private static bool TryViaExplorer(string arguments, string target)
        {
            try
            {
                // UseShellExecute false starts explorer.exe directly with the prepared argument
                // string.
                var startInfo = new System.Diagnostics.ProcessStartInfo(ExplorerPath(), arguments)
                {
                    UseShellExecute = false,
                };

                using (System.Diagnostics.Process.Start(startInfo)) { }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Could not open '" + target + "' via explorer.exe (" + Describe(ex) + ")", ex);
                return false;
            }
        }

        private static string ExplorerPath()
        {
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
        }

        private static string Describe(Exception exception)
        {
            // Adds the Win32 codes to the log text. For example, an HResult of -2147467259 is
            // printed as 0x80004005.
            if (exception is System.ComponentModel.Win32Exception win32)
            {
                return "Win32Exception " + string.Format(
                    "NativeErrorCode={0}, HResult=0x{1:X8}", win32.NativeErrorCode, win32.HResult);
            }

            return exception.GetType().Name;
        }
    }
}
