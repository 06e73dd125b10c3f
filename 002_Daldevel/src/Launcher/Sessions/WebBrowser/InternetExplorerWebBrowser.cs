/*
 * Hosts a Windows Forms browser control (EnhancedWebBrowser) inside a WPF WindowsFormsHost and
 * exposes navigation, cookie clearing, favicon lookup and login-form auto-fill for a session.
 * Auto-fill depends on SetSettings having supplied a WebBrowserSettings; until then FillAutoLogin
 * returns false, both on the first DocumentCompleted and from ExecuteScript. FillAutoLogin writes
 * the username, password, domain and custom fields through SetElementValue, which finds inputs by
 * pseudo id, id, name or class and recurses into frames, and may then press the submit control
 * through ClickElement. ValidateElement limits every match to a form with the configured id or
 * name. Navigation events are relayed as IsLoading, FaviconUrlChanged and EndLoading.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Controls;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sessions.WebBrowser;
using Daldevel.Launcher.Utilities;
using Daldevel.Launcher.WebBrowser;

namespace Daldevel.Launcher.Sessions.WebBrowser
{
    public class InternetExplorerWebBrowser : IWebBrowserControl, IAutoLoginWebBrowserControl, IFaviconWebBrowserControl
    {
        /// <summary>
        /// Runs as a javascript: URL in the current page: each cookie pair is rewritten once for
        /// every domain suffix of '.'+host and every prefix of the path, with an expiry 1e11 ms in
        /// the past, so copies set at any of those scopes are expired.
        /// </summary>
        private const string REMOVE_COOKIES_SCRIPT = "javascript:void((function(){var a,b,c,e,f;f=0;a=document.cookie.split('; ');for(e=0;e<a.length&&a[e];e++){f++;for(b='.'+location.host;b;b=b.replace(/^(?:%5C.|[^%5C.]+)/,'')){for(c=location.pathname;c;c=c.replace(/.$/,'')){document.cookie=(a[e]+'; domain='+b+'; path='+c+'; expires='+new Date((new Date()).getTime()-1e11).toGMTString());}}}})())";

        private EnhancedWebBrowser control;
        private readonly WindowsFormsHost host;
        /// <summary>
        /// Set by the first DocumentCompleted so auto-fill runs only once per instance; later page
        /// loads only raise EndLoading.
        /// </summary>
        private bool isScriptExecuted;
        /// <summary>
        /// Supplied by SetSettings and null until then, which makes auto-fill return false without
        /// touching the page.
        /// </summary>
        private WebBrowserSettings settings;

        /// <summary>
        /// Completed in the constructor, so awaiting callers continue at once; this control needs
        /// no asynchronous start-up.
        /// </summary>
        public TaskCompletionSource<bool> IsInitialized { get; } = new TaskCompletionSource<bool>();

        public InternetExplorerWebBrowser()
        {
            control = new EnhancedWebBrowser();
            host = new WindowsFormsHost { Child = control };

            // Navigating maps to IsLoading, Navigated to the favicon lookup plus EndLoading, and
            // DocumentCompleted to the one-time auto-fill plus EndLoading.
            control.Navigated += ControlOnNavigated;
            control.Navigating += ControlOnNavigating;
            control.DocumentCompleted += ControlOnDocumentCompleted;
            IsInitialized.SetResult(true);
        }

        /// <summary>
        /// Raised with a null sender, unlike FaviconUrlChanged, which passes this instance.
        /// </summary>
        public event EventHandler EndLoading;

        public event EventHandler<string> FaviconUrlChanged;

        public event EventHandler IsLoading;

        public string AutoLoginScript { get; set; }

        public bool CanGoBack => control.CanGoBack;

        public bool CanGoForward => control.CanGoForward;

        public FrameworkElement Control => host;

        public string FillLoginScript { get; set; }

        /// <summary>
        /// Set by DocumentCompleted to whether the first auto-fill filled a username or password
        /// field.
        /// </summary>
        public bool HasJavascript { get; set; }

        public string Home { get; set; }

        /// <summary>
        /// Empty string rather than null before any page has loaded.
        /// </summary>
        public string Uri => control.Url?.AbsoluteUri ?? string.Empty;

        public void Cancel()
        {
            control.Stop();
        }

        public void ClearCookies()
        {
            // Acts on the page currently loaded, so only cookies visible to its host and path are
            // expired.
            control.Navigate(REMOVE_COOKIES_SCRIPT);
        }

        /// <summary>
        /// Only detaches the three handlers wired in the constructor; events raised afterwards no
        /// longer reach this object.
        /// </summary>
        public void Dispose()
        {
            control.Navigated -= ControlOnNavigated;
            control.Navigating -= ControlOnNavigating;
            control.DocumentCompleted -= ControlOnDocumentCompleted;
        }

        /// <summary>
        /// Fills the page again with the stored settings; the result of FillAutoLogin is discarded
        /// and HasJavascript is not updated here.
        /// </summary>
        public void ExecuteScript(bool autoLogin = false)
        {
            FillAutoLogin(settings, autoLogin);
        }

        public void GoBack()
        {
            control.GoBack();
        }

        public void GoForward()
        {
            control.GoForward();
        }

        /// <summary>
        /// Navigates to the argument; the Home property is not consulted.
        /// </summary>
        public void GoHome(string home)
        {
            control.Navigate(home);
        }

        public void Navigate(string url)
        {
            control.Navigate(url);
        }

        /// <summary>
        /// Unlike Cancel, which halts the current load, this replaces the page with a blank one.
        /// </summary>
        public void Stop()
        {
            control.Navigate("about:blank");
        }

        public void Refresh()
        {
            control.Refresh();
        }

        /// <summary>
        /// Keeps the settings for later auto-fill calls and applies script-error suppression to the
        /// control immediately.
        /// </summary>
        public void SetSettings(WebBrowserSettings settings)
        {
            this.settings = settings;
            control.ScriptErrorsSuppressed = settings.ScriptErrorsSuppressed;

            var authenticationMode = settings.AuthenticationMode;
        }

        /// <summary>
        /// Clicks the first matching element, trying in order the [SUBMIT] pseudo id (any submit
        /// input or button, through ProcessSubmit), then elements whose id, then name, then value
        /// attribute equals controlId ignoring case, each filtered by ValidateElement; if nothing
        /// matches it recurses into every frame. Exceptions are logged and yield false.
        /// </summary>
        private static bool ClickElement(HtmlDocument htmlDocument, string controlId, string formId)
        {
            if (htmlDocument == null)
            {
                return false;
            }

            try
            {
                // If no submit control qualifies, the search falls through and looks for an
                // element literally identified as [SUBMIT].
                if (controlId.ToUpper() == "[SUBMIT]")
                {
                    if (ProcessSubmit(htmlDocument, formId))
                    {
                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>()
                    .Where(x => string.Compare(x.Id, controlId, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        var domElement = element.DomElement;
                        // The click is invoked by reflection on the underlying DOM object; if its
                        // type exposes no click method nothing is invoked, and true is still
                        // returned.
                        domElement.GetType().GetMethod("click")?.Invoke(domElement, new object[] { });

                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>()
                    .Where(x => string.Compare(x.Name, controlId, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        var domElement = element.DomElement;
                        domElement.GetType().GetMethod("click")?.Invoke(domElement, new object[] { });

                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>()
                    .Where(x => string.Compare(x.GetAttribute("value"), controlId, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        var domElement = element.DomElement;
                        domElement.GetType().GetMethod("click")?.Invoke(domElement, new object[] { });

                        return true;
                    }
                }

                // Frame contents are separate documents, so each is searched by recursion; a frame
                // that throws is logged and the next one is tried.
                if (htmlDocument.Window != null && htmlDocument.Window.Frames != null)
                {
                    foreach (HtmlWindow window in htmlDocument.Window.Frames)
                    {
                        try
                        {
                            if (ClickElement(window.Document, controlId, formId))
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            LauncherApp.Current.Get<LogManager>().LogException(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Fills the first password-type input that passes ValidateElement and focuses it; the type
        /// check is exact and case-sensitive, and exceptions are left to the caller's handler.
        /// </summary>
        private static bool ProcessPassword(HtmlDocument htmlDocument, string value, string formId)
        {
            foreach (HtmlElement element in htmlDocument.GetElementsByTagName("input"))
            {
                if (element.GetAttribute("type") == "password" && ValidateElement(element, formId))
                {
                    element.SetAttribute("value", value);
                    element.Focus();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clicks the first submit-type input or, failing that, the first submit-type button that
        /// passes ValidateElement; the type comparison is case-sensitive.
        /// </summary>
        private static bool ProcessSubmit(HtmlDocument htmlDocument, string formId)
        {
            try
            {
                foreach (HtmlElement element in htmlDocument.GetElementsByTagName("input"))
                {
                    if (element != null && element.GetAttribute("type") == "submit" && ValidateElement(element, formId))
                    {
                        var domElement = element.DomElement;
                        if (domElement != null)
                        {
                            domElement.GetType().GetMethod("click")?.Invoke(domElement, new object[] { });
                            return true;
                        }
                    }
                }

                foreach (HtmlElement element in htmlDocument.GetElementsByTagName("button"))
                {
                    if (element != null && element.GetAttribute("type") == "submit" && ValidateElement(element, formId))
                    {
                        var domElement = element.DomElement;
                        if (domElement != null)
                        {
                            domElement.GetType().GetMethod("click")?.Invoke(domElement, new object[] { });
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Treats the input directly before the first qualifying password input as the username
        /// field; the loop starts at 1 so index i - 1 always exists. Example: inputs [hidden, text,
        /// password] put the value into the text input at index 1. Only the password input is
        /// checked by ValidateElement, not the field that receives the value.
        /// </summary>
        private static bool ProcessUserName(HtmlDocument htmlDocument, string value, string formId)
        {
            try
            {
                var htmlElements = htmlDocument.GetElementsByTagName("input");
                for (int i = 1; i < htmlElements.Count; i++)
                {
                    if (htmlElements[i].GetAttribute("type") == "password" && ValidateElement(htmlElements[i], formId))
                    {
                        htmlElements[i - 1].SetAttribute("value", value);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes value into a field and reports whether one was found. Null or empty values give
        /// false; otherwise variables are expanded, the [PASSWORD] and [USERNAME] pseudo ids are
        /// tried, then inputs whose id, name or className equals controlId and whose type equals
        /// inputType (both ignoring case), and finally every frame.
        /// </summary>
        private static bool SetElementValue(HtmlDocument htmlDocument, string controlId, string value, string formId, string inputType)
        {
            try
            {
                if (htmlDocument == null || string.IsNullOrEmpty(value))
                {
                    return false;
                }

                value = VariableUtility.ExpandVariables(value);

                // When a pseudo id finds no field, the search continues with it as a literal id,
                // name or class.
                if (controlId.ToUpper() == "[PASSWORD]")
                {
                    if (ProcessPassword(htmlDocument, value, formId))
                    {
                        return true;
                    }
                }

                if (controlId.ToUpper() == "[USERNAME]")
                {
                    if (ProcessUserName(htmlDocument, value, formId))
                    {
                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>().Where(x =>
                    string.Compare(x.Id, controlId, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.TagName, "input", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.GetAttribute("type"), inputType, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        element.SetAttribute("value", value);
                        // Appends a background colour so the filled field is visibly marked; the
                        // leading semicolon keeps any existing inline style separate.
                        element.Style = (element.Style ?? string.Empty) + ";background-color:#ADD8E6";
                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>().Where(x =>
                    string.Compare(x.Name, controlId, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.TagName, "input", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.GetAttribute("type"), inputType, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        element.SetAttribute("value", value);
                        element.Style = (element.Style ?? string.Empty) + ";background-color:#ADD8E6";
                        return true;
                    }
                }

                foreach (var element in htmlDocument.All.Cast<HtmlElement>().Where(x =>
                    string.Compare(x.GetAttribute("className"), controlId, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.TagName, "input", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.GetAttribute("type"), inputType, StringComparison.InvariantCultureIgnoreCase) == 0).ToList())
                {
                    if (ValidateElement(element, formId))
                    {
                        element.SetAttribute("value", value);
                        element.Style = (element.Style ?? string.Empty) + ";background-color:#ADD8E6";
                        return true;
                    }
                }

                if (htmlDocument.Window != null && htmlDocument.Window.Frames != null)
                {
                    foreach (HtmlWindow window in htmlDocument.Window.Frames)
                    {
                        try
                        {
                            // The value passed down has already been expanded once, and the
                            // recursive call runs ExpandVariables on it again.
                            if (SetElementValue(window.Document, controlId, value, formId, inputType))
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            LauncherApp.Current.Get<LogManager>().LogException(ex);
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Accepts any element when formId is empty. Otherwise hidden input or span elements are
        /// rejected, and an element passes only if it or one of its ancestors is a form whose id or
        /// name equals formId ignoring case; reaching the root without one gives false.
        /// </summary>
        private static bool ValidateElement(HtmlElement element, string formId)
        {
            if (string.IsNullOrEmpty(formId))
            {
                return true;
            }

            if (element != null &&
                (string.Compare(element.TagName, "input", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(element.TagName, "span", StringComparison.InvariantCultureIgnoreCase) == 0) &&
                string.Compare(element.GetAttribute("type"), "hidden", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return false;
            }

            while (element != null)
            {
                if (string.Compare(element.Id, formId, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(element.Name, formId, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (string.Compare(element.TagName, "form", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }

                element = element.Parent;
            }

            return false;
        }

        /// <summary>
        /// Auto-submit is requested only when settings exist and AutoSubmit is true; EndLoading is
        /// raised after every completed document.
        /// </summary>
        private void ControlOnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs)
        {
            if (!isScriptExecuted)
            {
                isScriptExecuted = true;
                HasJavascript = FillAutoLogin(settings, settings?.AutoSubmit == true);
            }

            EndLoading?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// EndLoading is raised here as well as in ControlOnDocumentCompleted, so one page load can
        /// raise it more than once; as an async void handler, both events fire only after the
        /// favicon lookup finishes.
        /// </summary>
        private async void ControlOnNavigated(object sender, EventArgs eventArgs)
        {
            // The favicon is looked up by host only; a page without a host has none.
            var faviconUrl = await WindowsWebBrowserUtility.GetFaviconAsync(control.Url?.Host);
            FaviconUrlChanged?.Invoke(this, faviconUrl);
            EndLoading?.Invoke(null, EventArgs.Empty);
        }

        private void ControlOnNavigating(object sender, EventArgs eventArgs)
        {
            IsLoading?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when the username or the password field was filled, whether or not a submit
        /// happened; a disposed control, missing document or null settings give false. Only
        /// UnauthorizedAccessException is caught here; the helpers log most other exceptions
        /// themselves.
        /// </summary>
        private bool FillAutoLogin(WebBrowserSettings webConnection, bool autoSubmit)
        {
            if (control.IsDisposed)
            {
                return false;
            }

            try
            {
                var htmlDocument = control.Document;

                if (htmlDocument == null || webConnection == null)
                {
                    return false;
                }

                var isUsernameSet = false;
                var isPasswordSet = false;

                // The username field is tried as a text, then email, then textfield input,
                // stopping at the first that takes the value.
                if (!string.IsNullOrEmpty(webConnection.UserNameControlId))
                {
                    isUsernameSet = SetElementValue(htmlDocument, webConnection.UserNameControlId, webConnection.Username, webConnection.FormId, "text");
                    if (!isUsernameSet)
                    {
                        isUsernameSet = SetElementValue(htmlDocument, webConnection.UserNameControlId, webConnection.Username, webConnection.FormId, "email");
                    }

                    if (!isUsernameSet)
                    {
                        isUsernameSet = SetElementValue(htmlDocument, webConnection.UserNameControlId, webConnection.Username, webConnection.FormId, "textfield");
                    }
                }

                if (!string.IsNullOrEmpty(webConnection.PasswordControlId))
                {
                    // The SecureString password is converted to a plain string so it can be
                    // written into the page.
                    isPasswordSet = SetElementValue(htmlDocument, webConnection.PasswordControlId, SecureStringHelper.ToString(webConnection.Password), webConnection.FormId, "password");
                }

                if (!string.IsNullOrEmpty(webConnection.DomainControlId))
                {
                    // The domain goes into a text input or, failing that, a password input; its
                    // result does not affect the return value.
                    if (!SetElementValue(htmlDocument, webConnection.DomainControlId, webConnection.Domain, webConnection.FormId, "text"))
                    {
                        SetElementValue(htmlDocument, webConnection.DomainControlId, webConnection.Domain, webConnection.FormId, "password");
                    }
                }

                if (webConnection.CustomAutoFillHtmlItems != null)
                {
                    foreach (var item in webConnection.CustomAutoFillHtmlItems)
                    {
                        if (!string.IsNullOrEmpty(item.HtmlControlID))
                        {
                            // Custom items carry their own form id and input type, and their
                            // results are ignored.
                            SetElementValue(htmlDocument, item.HtmlControlID, item.Value, item.FormID, item.InputType);
                        }
                    }
                }

                var valueReturned = isUsernameSet || isPasswordSet;
                // Submits only when a submit control is configured, the username was filled, the
                // password was filled or no password control is configured, and autoSubmit is set.
                // Example: username filled but a configured password control not found, so no
                // click happens.
                if (!string.IsNullOrEmpty(webConnection.SubmitControlId) && isUsernameSet && (isPasswordSet || string.IsNullOrEmpty(webConnection.PasswordControlId)) && autoSubmit)
                {
                    if (webConnection.SubmitControlId.ToUpper() == "[ENTER]")
                    {
                        // The [ENTER] pseudo id clicks nothing and returns true at once.
                        return true;
                    }

                    // Whether the click succeeds does not change the returned value.
                    ClickElement(htmlDocument, webConnection.SubmitControlId, webConnection.FormId);
                }

                return valueReturned;
            }
            catch (UnauthorizedAccessException ex)
            {
                LauncherApp.Current.Get<LogManager>().LogException(ex);
            }

            return false;
        }
    }
}
