/*
 * Converts AppState to and from custom-scheme URLs. AppStateToUrl writes the scheme, host and
 * set-state path, followed by a query string that CreateQueryStringForAppStateUrl builds from the
 * AppState fields; idForPopUp is added only when it is non-null. UrlToAppState reverses this. It
 * checks the scheme, host and path, splits the query into a dictionary of unescaped key/value
 * pairs, and reads each field through the typed Get helpers. Those helpers throw
 * ArgumentException, naming the key and the URL, when a value is missing or malformed.
 * GetUseCurrentAppStateUrl builds a query-less URL that UrlToAppState rejects, because only the
 * set-state path is accepted there.
 */
using System;
using System.Collections.Generic;

public static class AppStateUrl
{
    // WARNING: AppState URLs are externally recognized.  Any changes to the URL scheme
    // (including query-string keys), can cause breakage which will be unintentional to
    // this project.  Please exercise caution when making any changes to these values, and
    // contact the Reader Native Store team to confirm such changes should be made.

    // Note that custom URLs are not standardized (although it could be argued that
    // they are recommended for adherance to a somewhat standardized URI scheme).
    // You absolutely should not read these same conventions into custom URL
    // implementation done by third parties (e.g., across organization boundaries).

    private const string UrlScheme = "aurynauraclereader";
    private const string UrlHost = "calmenia-auracle-reader";

    /// <summary>
    /// Path for the URL that carries no state; no query string is ever attached to it.
    /// </summary>
    private const string UrlUseCurrentAppStatePath = "/useCurrentAppState";
    private const string UrlSetAppStatePath = "/setAppState";

    /// <summary>
    /// Query keys. UrlToAppState requires every key except productIdForPopUp, which maps to the
    /// field AppState.idForPopUp.
    /// </summary>
    private const string UrlQueryStrViewKey = "view";
    private const string UrlQueryStrSelectedIndexKey = "selectedIndex";
    private const string UrlQueryStrIsPopUpEnabledKey = "isPopUpEnabled";
    private const string UrlQueryStrSelectedTabIndexKey = "selectedTabIndex";
    private const string UrlQueryStrIsPopUpForBookKey = "isPopUpForBook";
    private const string UrlQueryStrProductIdForPopUpKey = "productIdForPopUp";

    public static string GetUseCurrentAppStateUrl()
    {
        // The result is the scheme, "://", the host, then the path, with no query string.
        return String.Format("{0}://{1}{2}", UrlScheme, UrlHost, UrlUseCurrentAppStatePath);
    }

    public static string AppStateToUrl(AppState appState)
    {
        // The query string already begins with '?', so it is appended directly after the path.
        return String.Format(
            "{0}://{1}{2}{3}",
            UrlScheme, UrlHost, UrlSetAppStatePath,
            CreateQueryStringForAppStateUrl(appState)
        );
    }

    /// <summary>
    /// Any state written by AppStateToUrl whose view is a named View member reads back with the
    /// same field values, because values are escaped on write and unescaped here.
    /// </summary>
    public static AppState UrlToAppState(string url)
    {
        // Parse the provided URL and validate recognized parts

        Uri uri = new Uri(url);

        // Uri.Scheme is always lower case, so this compares against the lower-case constant. A
        // malformed or relative string has already failed in the Uri constructor with
        // UriFormatException, not ArgumentException.
        if (uri.Scheme != UrlScheme) {
            throw new ArgumentException(String.Format(
                "AppState URL contains invalid scheme \"{0}\" (URL = \"{1}\")",
                uri.Scheme, url
            ));
        }

        if (uri.Host != UrlHost) {
            throw new ArgumentException(String.Format(
                "AppState URL contains invalid host \"{0}\"(URL = \"{1}\")",
                uri.Host, url
            ));
        }

        // Only the set-state path is accepted, so a URL from GetUseCurrentAppStateUrl is rejected
        // here.
        if (uri.AbsolutePath != UrlSetAppStatePath) {
            throw new ArgumentException(String.Format(
                "AppState URL contains invalid path \"{0}\"(URL = \"{1}\")",
                uri.AbsolutePath, url
            ));
        }

        // Parse the query string into a Dictionary

        Dictionary<string, string> keyValPairs = new Dictionary<string, string>();
        char[] keyValPairSeparator = new char[] { '=' };

        // Example: "?view=A&selectedIndex=2" becomes "view=A" and "selectedIndex=2". An empty
        // query yields one empty section, which then fails the pair check, so a URL without a
        // query string is rejected.
        string[] queryStrSections = uri.Query.TrimStart(new char[] { '?' }).Split(new char[] { '&' });

        foreach (string queryStrSection in queryStrSections) {
            string[] keyValPairArray = queryStrSection.Split(keyValPairSeparator);

            // Exactly one '=' is required: "a=b=c" splits into three parts and "a" into one, and
            // both throw. Values written by CreateQueryStringForAppStateUrl cannot trip this,
            // because EscapeDataString encodes '=' and '&'.
            if (keyValPairArray.Length != 2) {
                throw new ArgumentException(String.Format(
                    "AppState URL contains invalid query-string key/value pair \"{0}\" (URL = \"{1}\")",
                    queryStrSection, url
                ));
            }

            // Keys and values are unescaped only after splitting, so an encoded '=' or '&' stays
            // inside its value. Dictionary.Add throws ArgumentException when the same key appears
            // twice.
            keyValPairs.Add(Uri.UnescapeDataString(keyValPairArray[0]), Uri.UnescapeDataString(keyValPairArray[1]));
        }

        // Construct and validate the AppState

        AppState appState = new AppState();

        string viewStr;
        // Enum.Parse ignores case here and also accepts a numeric string, so "0" is parsed as well
        // as a member name.
        if (keyValPairs.TryGetValue(UrlQueryStrViewKey, out viewStr)) {
            try {
                appState.view = (View)Enum.Parse(typeof(View), viewStr, true);
            } catch (ArgumentException e) {
                throw new ArgumentException(String.Format(
                    "AppState URL contains invalid {0} value {1} (URL = \"{2}\")",
                    UrlQueryStrViewKey, viewStr, url
                ), e);
            }
        } else {
            throw new ArgumentException(String.Format(
                "AppState URL does not contain required {0} query-string key/value pair (URL = \"{1}\")", UrlQueryStrViewKey, url
            ));
        }

        // Each helper throws when its key is absent, so all four of these keys are required.
        appState.selectedIndex = GetIntKeyValuePairValue(url, keyValPairs, UrlQueryStrSelectedIndexKey);
        appState.isPopUpEnabled = GetBoolKeyValuePairValue(url, keyValPairs, UrlQueryStrIsPopUpEnabledKey);
        appState.selectedTabIndex = GetIntKeyValuePairValue(url, keyValPairs, UrlQueryStrSelectedTabIndexKey);
        appState.isPopUpForBook = GetBoolKeyValuePairValue(url, keyValPairs, UrlQueryStrIsPopUpForBookKey);

        // An absent key leaves idForPopUp null, matching the writer, which omits the key for null.
        // An empty value ("productIdForPopUp=") gives an empty string, not null.
        if (keyValPairs.ContainsKey(UrlQueryStrProductIdForPopUpKey)) {
            appState.idForPopUp = GetStringKeyValuePairValue(url, keyValPairs, UrlQueryStrProductIdForPopUpKey);
        } else {
            appState.idForPopUp = null;
        }

        return appState;
    }

    /// <summary>
    /// Example: view A, selectedIndex 2, pop-up off, tab 0, not for a book and id "x y" give
    /// "?view=A&amp;selectedIndex=2&amp;isPopUpEnabled=False&amp;selectedTabIndex=0&amp;isPopUpForBook=False&amp;productIdForPopUp=x%20y",
    /// with the pairs in dictionary enumeration order.
    /// </summary>
    private static string CreateQueryStringForAppStateUrl(AppState appState)
    {
        // Construct a Dictionary of key/value pairs to be used to create the query-string

        Dictionary<string, string> keyValPairs = new Dictionary<string, string> {
            { UrlQueryStrViewKey, Enum.GetName(typeof(View), appState.view) },
            { UrlQueryStrSelectedIndexKey, appState.selectedIndex.ToString() },
            { UrlQueryStrIsPopUpEnabledKey, appState.isPopUpEnabled.ToString() },
            { UrlQueryStrSelectedTabIndexKey, appState.selectedTabIndex.ToString() },
            { UrlQueryStrIsPopUpForBookKey, appState.isPopUpForBook.ToString() }
        };

        if (appState.idForPopUp != null) {
            keyValPairs.Add(UrlQueryStrProductIdForPopUpKey, appState.idForPopUp);
        }

        // Construct a collection of key/value pair strings from the Dictionary

        List<string> keyValPairStrs = new List<string>(keyValPairs.Count);
        foreach (KeyValuePair<string, string> keyValPair in keyValPairs) {
            // Both the key and the value are percent-encoded, so reserved characters in idForPopUp
            // cannot split a pair.
            keyValPairStrs.Add(String.Format("{0}={1}", Uri.EscapeDataString(keyValPair.Key), Uri.EscapeDataString(keyValPair.Value)));
        }

        // Return the collection of key value pair strings as a single query-string

        return "?" + StringUtils.Join("&", keyValPairStrs);
    }

    /// <summary>
    /// Parses the value with int.Parse. A non-numeric value, or one outside the Int32 range such as
    /// "2147483648", is rethrown as ArgumentException wrapping the original exception.
    /// </summary>
    private static int GetIntKeyValuePairValue(string url, Dictionary<string, string> keyValPairs, string key)
    {
        string valStr;
        if (keyValPairs.TryGetValue(key, out valStr)) {
            Exception exception = null;
            try {
                return int.Parse(valStr);
            } catch (FormatException e) {
                exception = e;
            } catch (OverflowException e) {
                exception = e;
            }

            if (exception != null) {
                throw new ArgumentException(String.Format(
                    "AppState URL contains invalid {0} value {1} (URL = \"{2}\")",
                    key, valStr, url
                ), exception);
            }
        } else {
            throw new ArgumentException(String.Format(
                "AppState URL does not contain required {0} query-string key/value pair (URL = \"{1}\")", key, url
            ));
        }
        return 0;
    }

    /// <summary>
    /// Accepts only "true" or "false" in any letter case; "1", "yes" or an empty value throws.
    /// </summary>
    private static bool GetBoolKeyValuePairValue(string url, Dictionary<string, string> keyValPairs, string key)
    {
        string valStr;
        if (keyValPairs.TryGetValue(key, out valStr)) {
            string valLowerCaseStr = valStr.ToLower();
            if (valLowerCaseStr == "true") {
                return true;
            } else if (valLowerCaseStr == "false") {
                return false;
            } else {
                throw new ArgumentException(String.Format(
                    "AppState URL contains invalid {0} value {1} (URL = \"{2}\")",
                    key, valStr, url
                ));
            }
        } else {
            throw new ArgumentException(String.Format(
                "AppState URL does not contain required {0} query-string key/value pair (URL = \"{1}\")", key, url
            ));
        }
    }
    
    /// <summary>
    /// Returns the unescaped value as it is; an empty string is allowed.
    /// </summary>
    private static string GetStringKeyValuePairValue(string url, Dictionary<string, string> keyValPairs, string key)
    {
        string valStr;
        if (keyValPairs.TryGetValue(key, out valStr)) {
            return valStr;
        } else {
            throw new ArgumentException(String.Format(
                "AppState URL does not contain required {0} query-string key/value pair (URL = \"{1}\")", key, url
            ));
        }
    }
}
