namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// The licence token and the refresh token of the signed-in user, kept in the user settings.
    /// </summary>
    public static class TokenStore
    {
        public static string License
        {
            get => TokenSettings.Default.LicenseJwt;
            internal set
            {
                TokenSettings.Default.LicenseJwt = value ?? "";
                TokenSettings.Default.Save();
            }
        }

        public static string Refresh
        {
            get => TokenSettings.Default.ResetJwt;
            internal set
            {
                TokenSettings.Default.ResetJwt = value ?? "";
                TokenSettings.Default.Save();
            }
        }

        public static void Clear()
        {
            TokenSettings.Default.LicenseJwt = "";
            TokenSettings.Default.ResetJwt = "";
            TokenSettings.Default.Save();
        }
    }
}
