namespace Installer.InstallerUtil
{
    /// <summary>
    /// The general strings (Resources\GeneralStrings.resx).
    /// </summary>
    public static class LocalizationString
    {
        /// <summary>
        /// The string, formatted with args where given.
        /// </summary>
        public static string GetGeneralString(string key, params object[] args)
        {
            string text = GeneralStrings.ResourceManager.GetString(key);
            return args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
