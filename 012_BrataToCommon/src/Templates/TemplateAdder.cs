using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrataTo.Common.Controls.Templates;
using BrataTo.Common.Debugging;
using BrataTo.Common.Events;
using log4net;

namespace BrataTo.Common.Templates
{
    /// <summary>
    /// Shows the EARS template menu and inserts the chosen template through the window's template
    /// service. Closed is raised when the menu closes, chosen or not.
    /// </summary>
    public sealed class TemplateAdder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TemplateAdder));

        /// <summary>A placeholder such as "&lt;system name&gt;".</summary>
        private static readonly Regex PLACEHOLDER = new Regex("<[^<>]*>", RegexOptions.Compiled);

        private readonly ITemplateService _templateService;

        public event EventHandler Closed;

        public TemplateAdder(ITemplateService templateService)
        {
            _templateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
        }

        public void ShowTemplateMenu(IWin32Window owner)
        {
            var dropdown = new EarsTemplateDropdown();
            dropdown.MenuClosed += Dropdown_MenuClosed;
            dropdown.Show();
        }

        private void Dropdown_MenuClosed(object sender, SelectionEventArgs e)
        {
            ((EarsTemplateDropdown)sender).MenuClosed -= Dropdown_MenuClosed;
            try
            {
                if (!string.IsNullOrEmpty(e.SelectionValue))
                    _templateService.AddTemplate(CreateTemplate(e.SelectionValue));
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
            finally
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The template text, with each placeholder and its offset in the text.</summary>
        internal static Template CreateTemplate(string text)
        {
            var words = new List<TemplateWord>();
            foreach (Match match in PLACEHOLDER.Matches(text))
                words.Add(new TemplateWord { Text = match.Value, Location = match.Index });

            return new Template { Text = text, FullText = text, TemplateWords = words };
        }
    }
}
