using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Tests.Session;
using OfficeHost;
using Xunit;

namespace BrataTo.Tests.Host
{
    public class HostTests
    {
        internal static string Sample(string name)
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "samples")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir ?? throw new DirectoryNotFoundException("samples"), "samples", name);
        }

        private static T Find<T>(Form form, string id) where T : Control => (T)form.Controls.Find(id, true).Single();

        [Fact]
        public void RibbonFromXmlCallsTheAddInsCallbacksByName()
        {
            UiThread.Run(async () =>
            {
                using (var form = new HostForm("word", Sample("requirements.txt"), typeof(ThisAddIn)))
                {
                    form.Show();
                    var addIn = (ThisAddIn)form.AddIn;
                    var actions = addIn.RibbonObject.Actions;
                    Assert.Equal("Test", form.Ribbon.Tabs.TabPages[0].Text);
                    Assert.False(Find<Button>(form, "mark").Enabled);
                    var dd = Find<ComboBox>(form, "dd");
                    Assert.Equal(new[] { "Item 0", "Item 1" }, dd.Items.Cast<string>());
                    Assert.Equal(1, dd.SelectedIndex);
                    Assert.Equal("ctx", form.Ribbon.ContextMenu.Items[0].Name);

                    form.Ribbon.Press("open");
                    await Task.Delay(200);
                    Assert.Equal("open True True", actions.Single());
                    Assert.True(Find<CheckBox>(form, "open").Checked);
                    Assert.Equal("Close", Find<CheckBox>(form, "open").Text);
                    Assert.Same(addIn.CustomTaskPanes[0].Control, form.PaneViews.Single().Controls[0]);

                    // A selection in the document text becomes the stand-in's Selection.
                    var text = form.Controls.OfType<TextBox>().Single();
                    text.Select(2, 10);
                    typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { new KeyEventArgs(Keys.Right) });
                    Assert.Equal(12, addIn.Application.ActiveWindow.Selection.End);
                    form.Ribbon.InvalidateControl("mark");
                    await Task.Delay(200);
                    Assert.True(Find<Button>(form, "mark").Enabled);

                    // A failing callback is reported, as Office does, not thrown.
                    form.Ribbon.Press("mark");
                    Assert.Contains("marking failed", form.Ribbon.Errors.Single());
                    form.Ribbon.Press("opt1");
                    dd.SelectedIndex = 0;
                    Assert.Equal(new[] { "opt1 1", "choose a 0" }, actions.Skip(1));
                    form.Close();
                }
            });
        }
    }
}
