using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Shows the server the add-in is connected to and, when signed in, the user and the tenant or
    /// licence pool.
    /// </summary>
    public static class UserInfo
    {
        private const string CAPTION = "User Information";

        public static void ShowUserInfo(string url, IWin32Window owner = null)
        {
            QvsMessageDialog.ShowInfoDialog("Server: " + url, CAPTION, owner: owner);
        }

        public static void ShowUserInfo(string url, string user, string poolLabel, string pool, IWin32Window owner)
        {
            QvsMessageDialog.ShowInfoDialog("Server: " + url + "\nUser: " + user + "\n" + poolLabel + pool, CAPTION, owner: owner);
        }
    }
}
