/*
 * Exposes ribbon text and images from the project's resource classes: supertip strings, labels
 * built from a title plus a value, and bitmaps. Every member is an expression-bodied property or a
 * static method, so it reads its resource again on each call and keeps no state of its own.
 */
using System;
using System.Drawing;
using System.Resources;
using BrataTo.Common;
using BrataTo.Common.Properties;

namespace BrataTo.Common.Main
{
    public static class RibbonResources
    {
        #region Internals
        public static string RefreshSupertip => Resources.RefreshSupertipQts;

        public static string DeleteSupertip => Resources.DeleteSupertipQts;

        public static string PublishSupertip => Resources.PublishSupertipQts;
        #endregion
        #region Label String Helpers

        /// <summary>
        /// Only null is replaced by the EmptyRibbonField placeholder, because ?? does not test for
        /// empty strings. MakeGroupLabel(null) returns GroupTitle followed by the placeholder,
        /// while MakeGroupLabel("") returns GroupTitle alone. The tenant and user helpers below
        /// follow the same rule.
        /// </summary>
        public static string MakeGroupLabel(string group)
        {
            return Resources.GroupTitle + (group ?? Resources.EmptyRibbonField);
        }

        public static string MakeTenantLabel(string alias)
        {
            return Resources.TenantTitle + (alias ?? Resources.EmptyRibbonField);
        }

        public static string MakeUserLabel(string user)
        {
            return Resources.UserTitle + (user ?? Resources.EmptyRibbonField);
        }
        #endregion
        #region Ribbon Icon Helpers
        /// <summary>
        /// This is the only image taken from the BrataTo.Controls resources rather than this
        /// project's, and it goes through ToBitmap on every access.
        /// </summary>
        public static Bitmap BrataToIconImage => BrataTo.Controls.Properties.Resources.BrataTo.ToBitmap();
        public static Bitmap ConfigurationImage => Resources.Edit_Config_Icon;
        public static Bitmap RemoveMarkIcon => Resources.RemoveMarkIcon;
        public static Bitmap DeleteImage => Resources.TrashConfig;
        public static Bitmap RefreshImage => Resources.Refresh;
        public static Bitmap PublishIcon => Resources.SaveIcon;
        public static Bitmap ExportIcon => Resources.ExportIcon;
        public static Bitmap HelpIcon => Resources.HelpIcon;
        public static Bitmap ToggleBackgroundIcon => Resources.ToggleBackgroundIcon;
        public static Bitmap TemplateIcon => Resources.Template_Icon;

        public static Bitmap AddIcon => Resources.PlusIcon;
        public static Bitmap RequirementFinderIcon => Resources.RequirementFinderIcon;
        public static Bitmap UserInfoIcon => Resources.UserInfoIcon;
        public static Bitmap LogoutIcon => Resources.LogoutIcon;
        public static Bitmap CopyIcon => Resources.CopyIcon;
        public static Bitmap OpenInNewIcon => Resources.OpenInNewIcon;
        public static Bitmap FileExportIcon => Resources.FileExportIcon;
        public static Bitmap CloudIcon => Resources.CloudIcon;
        #endregion
    }
}
