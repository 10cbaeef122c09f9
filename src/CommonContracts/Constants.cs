/*
 * Shared literal values: a UI hub timeout of 50000 ms (50 seconds), the default IPC port, and
 * string keys and cookie names used elsewhere.
 */
namespace CommonContracts
{
    internal static class Constants
    {
        public const int UiHubConnectionTimeoutMs = 50000;
        public const int DefaultIpcPort = 8841;
        /// <summary>
        /// nameof yields the field's own name, so renaming this field also changes its value.
        /// </summary>
        public static readonly string SkipUpdate = nameof(SkipUpdate);
        public static readonly string SessionCookieName = "sessionid";

        public static readonly string LastSuccessfulUserEmail = "email";
        public static readonly string CSRFcookieName = "csrftoken";
        public static readonly string SdkSession = "SdkSession";
        public static readonly string UserUUID = "useruuid";
    }
}
