/*
 * Builds a user agent string from the settings.
 */
using System;
using CommonContracts.Game;
using CommonContracts.Settings;

namespace CommonContracts;

internal class UserAgentCalculator
{
    public static string GetUserAgent(IAppSettings appSettings)
    {
        // The settings text is the format and "name version" fills {0}. With the default empty
        // text the result is empty, and a {1} placeholder would throw FormatException.
        return string.Format(appSettings.Features.UserAgentAdditionalInfo, string.Format("{0} {1}", appSettings.Ui.ApplicationName, appSettings.Runtime.Version));
    }
}
