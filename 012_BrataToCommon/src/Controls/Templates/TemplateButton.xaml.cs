/*
 * Menu item that shows an EARS template as an image and title, a description and the template
 * text, laid out in a XAML grid. Every other constructor chains to the parameterless one, so
 * InitializeComponent and Setup run before any content is set. Hovering swaps the grid background
 * between a light brush and a highlight brush, and AddItem nests further buttons as a submenu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrataTo.Common.Controls.Templates
{
    /// <summary>
    /// Interaction logic for TempateButton.xaml
    /// </summary>
    public partial class TemplateButton : MenuItem
    {
        public TemplateButton() : base()
        {
            InitializeComponent();
            Setup();
        }

        public TemplateButton(ImageSource image, string title, string text, string template) : this()
        {
            this.title.Content = title;
            this.description.Text = text;
            this.template.Text = template;
            this.image.Source = image;
        }

        /// <summary>
        /// Compact form without title or image: both are collapsed, the second grid row is held to
        /// zero height and the third column sizes to its content.
        /// </summary>
        public TemplateButton(string text, string template) : this()
        {
            this.description.Text = text;
            this.template.Text = template;

            title.Visibility = image.Visibility = Visibility.Collapsed;
            grid.RowDefinitions[1].MaxHeight = 0;
            grid.ColumnDefinitions[2].Width = GridLength.Auto;
        }

        private Brush _bgBrush;
        private Brush _highlightBrush;

        private void Setup()
        {
            BorderBrush = SystemColors.ActiveBorderBrush;
            _bgBrush = SystemColors.ControlLightLightBrush;
            // SystemColors brushes are frozen, so a clone is taken to get a brush whose Opacity
            // can be set.
            _highlightBrush = SystemColors.ActiveBorderBrush.Clone();
            _highlightBrush.Opacity = 1.0;

            template.TextWrapping = TextWrapping.Wrap;
            description.TextWrapping = TextWrapping.Wrap;

            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            // The item's own background and the grid's both start with the light brush; only the
            // grid's changes on hover.
            Background = _bgBrush;
            SetUnselectedBackground();
        }

        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetUnselectedBackground();

        }

        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetSelectedBackground();
        }

        private void SetUnselectedBackground()
        {
            grid.Background = _bgBrush;
        }

        private void SetSelectedBackground()
        {
            grid.Background = _highlightBrush;
        }

        public void AddItem(TemplateButton item)
        {
            Items.Add(item);
        }
    }
}
