/*
 * Shows a context menu of EARS requirement templates and reports which template string the user
 * clicked. The constructor builds the menu once: six template buttons with a separator between
 * each pair, the complex button holding a sorted submenu of further templates. Show clears the
 * static SelectedValue and opens the menu; clicking a leaf button stores its Tag string there, and
 * on close MenuClosed carries that value, or null if nothing was picked. While a top-level item
 * has focus a nested dispatcher frame runs, and it is ended on focus loss or close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Interop;
using System.Drawing;
using log4net;
using BrataTo.Common.Configuration;
using BrataTo.Common.Events;
using BrataTo.Common.Templates.EARS;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using BrataTo.Common.Properties;


namespace BrataTo.Common.Controls.Templates
{
    public class EarsTemplateDropdown : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Converted once when the type is initialised, so every button built later shares these
        /// image sources.
        /// </summary>
        private static readonly ImageSource UBIQUITOUS = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.Uniquitous_Icon);
        private static readonly ImageSource EVENT_DRIVEN = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.Event_Driven_Icon);
        private static readonly ImageSource STATE_DRIVEN = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.State_driven_Icon);
        private static readonly ImageSource COMPLEX = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.Complex_Icon);
        private static readonly ImageSource UNWANTED_BEHAVIOR = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.Unwanted_behaviour_Icon);
        private static readonly ImageSource OPTIONAL_FEATURE = ImageSourceFromBitmap(BrataTo.Common.Properties.Resources.Optional_Feature_Icon);


        /// <summary>
        /// Nested message loop pushed from ContextMenu_GotFocus; null when none is running or after
        /// OnMenuClosed has ended it.
        /// </summary>
        private DispatcherFrame _frame;
        private readonly ContextMenu _contextMenu;


        public event EventHandler<SelectionEventArgs> MenuClosed;
        /// <summary>
        /// Static, so it is shared by every dropdown instance: the latest click from any of them
        /// wins, and Show on any instance resets it.
        /// </summary>
        public static string SelectedValue { get; private set; }


        /// <summary>
        /// The menu and all its buttons are built here, once per instance, not on each Show.
        /// </summary>
        public EarsTemplateDropdown()
        {
            _contextMenu = MakeContextMenu();
        }

        public void Show()
        {
            Show(0, 0);
        }

        public void Show(int x, int y)
        {
            // Cleared first so a close without any click reports null instead of the previous
            // choice.
            SelectedValue = null;
            ShowContextMenu(x, y);
        }

        private ContextMenu MakeContextMenu()
        {
            var contextMenu = new ContextMenu() { Margin = new Thickness(0), Padding = new Thickness(0) };
            AddContextMenuButtons(contextMenu);
            contextMenu.GotFocus += ContextMenu_GotFocus;
            contextMenu.LostFocus += ContextMenu_LostFocus;
            contextMenu.Closed += OnMenuClosed;
            contextMenu.Focusable = true;
            contextMenu.IsEnabled = true;
            return contextMenu;
        }

        #region Menu Blocking

        private void ContextMenu_GotFocus(object sender, RoutedEventArgs e)
        {
            // Reacts only when the focused element's logical parent is the menu itself, that is a
            // top-level item; focus inside the complex submenu is ignored.
            if (LogicalTreeHelper.GetParent((DependencyObject)e.OriginalSource) == _contextMenu)
            {
                // Pushing is deferred through BeginInvoke so the focus event completes first;
                // PushFrame then runs a nested message loop inside the callback and returns only
                // once Continue is set to false.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new DispatcherOperationCallback(unused =>
                    {
                        // create a frame and push the frame
                        _frame = new DispatcherFrame();
                        // dispatcher is re-entered when this happened (Push dispatcher)
                        Dispatcher.PushFrame(_frame);
                        return null;
                    }), null);
            }
        }

        private void ContextMenu_LostFocus(object sender, RoutedEventArgs e)
        {
            // The frame is null if the queued callback has not pushed it yet; OnMenuClosed ends it
            // then.
            if (LogicalTreeHelper.GetParent((DependencyObject)e.OriginalSource) == _contextMenu && _frame != null)
            {
                _frame.Continue = false;  // dispatcher is exited.
            }
        }

        #endregion

        #region Context Menu

        private static void AddContextMenuButtons(ContextMenu contextMenu)
        {
            // Each property read builds fresh button instances; a separator goes before every item
            // but the first, giving six buttons and five separators.
            foreach (var button in new[]
            {
                UBIQUITOUS_BUTTON,
                STATE_DRIVEN_BUTTON,
                EVENT_DRIVEN_BUTTON,
                OPTIONAL_BUTTON,
                UNWANTED_BEHAVIOR_BUTTON,
                COMPLEX_BUTTON
            })
            {
                if (!contextMenu.Items.IsEmpty)
                {
                    AddSeparator(contextMenu);
                }
                contextMenu.Items.Add(button);
            }
        }

        void ShowContextMenu(int x, int y)
        {
            // Exactly 0,0 selects placement at the mouse, which is what Show() uses; any other
            // pair is taken as absolute offsets, e.g. (300, 0) puts the menu at x 300, y 0.
            if (x != 0 || y != 0)
            {
                _contextMenu.Placement = PlacementMode.Absolute;
                _contextMenu.VerticalOffset = y;
                _contextMenu.HorizontalOffset = x;
            }
            else
            {
                _contextMenu.Placement = PlacementMode.MousePoint;
            }
            _contextMenu.Focus();
            _contextMenu.IsOpen = true;
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            // All three handlers are detached, so on this instance the frame handling and
            // MenuClosed run for the first closing only.
            _contextMenu.Closed -= OnMenuClosed;
            _contextMenu.GotFocus -= ContextMenu_GotFocus;
            _contextMenu.LostFocus -= ContextMenu_LostFocus;

            // Ends a frame still running and clears the field, so a later LostFocus finds null and
            // does nothing.
            if (_frame != null)
            {
                _frame.Continue = false;  // dispatcher is exited.
                _frame = null;
            }
            MenuClosed?.Invoke(this, new SelectionEventArgs(SelectedValue));
        }

        private static void AddSeparator(ItemsControl cm)
        {
            var separator = new Separator()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(-50, 1, -50, 0)
            };
            cm.Items.Add(separator);
        }

        #endregion

        #region Template Buttons

        private static void OnItemClick(object sender, RoutedEventArgs e)
        {
            // Tag holds the template string set in MakeButton or MakeComplexButton; a null Tag
            // yields a null selection.
            SelectedValue = (sender as TemplateButton).Tag?.ToString();
            _logger.Debug($"Item clicked: {SelectedValue}");
        }

        private static ImageSource ImageSourceFromBitmap(Bitmap bmp)
        {
            // GetHbitmap creates a GDI handle; the WPF bitmap is built from it and the handle is
            // passed to DeleteObject in finally, even if conversion throws.
            var hBitmap = bmp.GetHbitmap();
            try
            {    
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                NativeMethods.DeleteObject(hBitmap);
            }
        }

        #region Template Button Properties

        /// <summary>
        /// Expression-bodied, so every read of these properties creates a new button with its own
        /// Click handler.
        /// </summary>
        private static TemplateButton UBIQUITOUS_BUTTON
            => MakeButton(UBIQUITOUS, FormResources.EarsDropdown_UbiquitousTitle, FormResources.EarsDropdown_UbiquitousText, FormResources.EarsDropdown_UbiquitousTemplate);

        private static TemplateButton STATE_DRIVEN_BUTTON
            => MakeButton(STATE_DRIVEN, FormResources.EarsDropdown_StateDrivenTitle, FormResources.EarsDropdown_StateDrivenText, FormResources.EarsDropdown_StateDrivenTemplate);

        private static TemplateButton EVENT_DRIVEN_BUTTON
            => MakeButton(EVENT_DRIVEN, FormResources.EarsDropdown_EventDrivenTitle, FormResources.EarsDropdown_EventDrivenText, FormResources.EarsDropdown_EventDrivenTemplate);

        private static TemplateButton OPTIONAL_BUTTON
            => MakeButton(OPTIONAL_FEATURE, FormResources.EarsDropdown_OptionalFeatureTitle, FormResources.EarsDropdown_OptionalFeatureText, FormResources.EarsDropdown_OptionalFeatureTemplate);

        private static TemplateButton UNWANTED_BEHAVIOR_BUTTON
            => MakeButton(UNWANTED_BEHAVIOR, FormResources.EarsDropdown_UnwantedTitle, FormResources.EarsDropdown_UnwantedText, FormResources.EarsDropdown_UnwantedTemplate);

        private static TemplateButton COMPLEX_BUTTON
        {
            get
            {
                // Built directly rather than through MakeButton, so it gets no Click handler and
                // no Tag; it only serves as parent of the submenu.
                var b = new TemplateButton(COMPLEX, FormResources.EarsDropdown_ComplexTitle, FormResources.EarsDropdown_ComplexText, FormResources.EarsDropdown_ComplexTemplate);

                // Entries are sorted by key; each key is shown as the description and each value
                // becomes the template text and the Tag.
                var buttons = EarsTemplate.COMPLEX_TEMPLATE_STRINGS
                    .OrderBy(x => x.Key)
                    .Select(x => MakeComplexButton(x.Key, x.Value)); 
                
                foreach (var button in buttons)
                {
                    // Same separator rule as the top-level menu: one before every sub-entry except
                    // the first.
                    if (!b.Items.IsEmpty)
                    {
                        AddSeparator(b);
                    }
                    b.AddItem(button);
                }

                return b;
            }
        }

        static TemplateButton MakeComplexButton(string description, string template)
        {
            var b = new TemplateButton(description, template) { Tag = template };
            b.Click += OnItemClick;
            return b;
        }

        private static TemplateButton MakeButton(ImageSource image, string title, string text, string template)
        {
            var b = new TemplateButton(image, title, text, template) { Tag = template };
            b.Click += OnItemClick;
            return b;
        }

        #endregion

        #endregion
    }
}
