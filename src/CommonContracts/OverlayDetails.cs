/*
 * Settings for an overlay: the CefLocation path and overlay URL, plus the name, value and secure
 * flag for both the session cookie and the CSRF cookie, with their shared domain and URL.
 */
namespace CommonContracts
{
    internal class OverlayDetails
    {
        public string CefLocation;
        public string OverlayUrl;

        public string CookieDomain;

        public string SessionCookieName;
        public string SessionCookieValue;
        public bool SessionCookieIsSecure;

        public string CsrfCookieName;
        public string CsrfCookieValue;
        public bool CsrfCookieIsSecure;

        public string CookieUrl;
    }
}
