using Microsoft.Win32;

namespace Squirrel.Update.Utils.WindowsApi
{
    public static class UriHelper
    {
        /// <summary>
        /// Makes links of the scheme open Update.exe: the command is the quoted path followed by the
        /// suffix, which closes the quote and adds the arguments.
        /// </summary>
        public static void RegisterUriScheme(RegistryKey root, string scheme, string updateExePath, string friendlyName, string commandSuffix)
        {
            using (var key = root.CreateSubKey(@"Software\Classes\" + scheme))
            {
                key.SetValue(string.Empty, "URL:" + friendlyName);
                key.SetValue("URL Protocol", string.Empty);
                using (var command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue(string.Empty, "\"" + updateExePath + commandSuffix);
            }
        }
    }
}
