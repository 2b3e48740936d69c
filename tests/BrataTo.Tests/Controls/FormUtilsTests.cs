using System.Windows.Forms;
using BrataTo.Controls;
using Xunit;

namespace BrataTo.Tests.Controls
{
    /// <summary>
    /// 002's mail link helper with the e-mail pattern and link prefix from FormResources.
    /// </summary>
    public class FormUtilsTests
    {
        [Fact]
        public void SetEmailLink_LinksTheAddressInTheLabelText()
        {
            using var link = new LinkLabel { Text = "Please write to support@brata.example today." };
            Assert.Equal("mailto:support@brata.example", FormUtils.SetEmailLink(link));
            Assert.Equal(new LinkArea(16, 21), link.LinkArea);

            link.Text = "No address here";
            Assert.Equal("mailto:", FormUtils.SetEmailLink(link));
            Assert.Equal(new LinkArea(0, 0), link.LinkArea);
        }
    }
}
