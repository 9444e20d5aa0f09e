/*
 * Lets a WPF WebBrowser be driven by a bindable SourceUri and checks each address before
 * navigating to it. A change of SourceUri cancels any pending check. A file address is then
 * navigated only if the file exists, and an http or https address only after a request for it gets
 * a response; a failed request clears the browser instead. Responses come back off the UI thread
 * and are posted to the dispatcher, where a result is dropped if SourceUri has changed in the
 * meantime. The pending request is kept on the browser, so the next change can abort it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace VelviNex.UI.Extensions;

// Web browser attached properties
public static class WebBrowser
{
    /// <summary>
    /// WebBrowser.Source is not bindable, so this property's change callback sets it.
    /// </summary>
    public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(WebBrowser), new FrameworkPropertyMetadata(null, OnSourceUriChanged));
    /// <summary>
    /// Title, error suppression and default-browser launch default to empty, false and true. Their
    /// callback only makes sure a navigation behavior exists, so a browser that changes none of
    /// them gets one only from SourceUri.
    /// </summary>
    public static readonly DependencyProperty DocumentTitleProperty = DependencyProperty.RegisterAttached("DocumentTitle", typeof(string), typeof(WebBrowser), new FrameworkPropertyMetadata(string.Empty, OnNavigationPropertyChanged));
    public static readonly DependencyProperty SuppressErrorsProperty = DependencyProperty.RegisterAttached("SuppressErrors", typeof(bool), typeof(WebBrowser), new FrameworkPropertyMetadata(false, OnNavigationPropertyChanged));
    public static readonly DependencyProperty LaunchDefaultBrowserProperty = DependencyProperty.RegisterAttached("LaunchDefaultBrowser", typeof(bool), typeof(WebBrowser), new FrameworkPropertyMetadata(true, OnNavigationPropertyChanged));
    public static readonly DependencyProperty WebBrowserNavigationBehaviourProperty = DependencyProperty.RegisterAttached("WebBrowserNavigationBehaviour", typeof(WebBrowserNavigationBehavior), typeof(WebBrowser), new PropertyMetadata());
    /// <summary>
    /// Holds the request that is currently checking this browser's address, or nothing when no
    /// check is pending.
    /// </summary>
    private static readonly DependencyProperty SourceUriValidationRequestProperty = DependencyProperty.RegisterAttached("SourceUriValidationRequest", typeof(WebRequest), typeof(WebBrowser), new PropertyMetadata());

    public static void SetSourceUri(System.Windows.Controls.WebBrowser dependencyObject, Uri value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(SourceUriProperty, value);
    }

    public static Uri GetSourceUri(System.Windows.Controls.WebBrowser dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (Uri)dependencyObject.GetValue(SourceUriProperty);
    }

    public static void SetDocumentTitle(System.Windows.Controls.WebBrowser dependencyObject, string value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(DocumentTitleProperty, value);
    }

    public static string GetDocumentTitle(System.Windows.Controls.WebBrowser dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (string)dependencyObject.GetValue(DocumentTitleProperty);
    }

    public static void SetSuppressErrors(System.Windows.Controls.WebBrowser dependencyObject, bool value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(SuppressErrorsProperty, value);
    }

    public static bool GetSuppressErrors(System.Windows.Controls.WebBrowser dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (bool)dependencyObject.GetValue(SuppressErrorsProperty);
    }

    public static void SetLaunchDefaultBrowser(System.Windows.Controls.WebBrowser dependencyObject, bool value)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        dependencyObject.SetValue(LaunchDefaultBrowserProperty, value);
    }

    public static bool GetLaunchDefaultBrowser(System.Windows.Controls.WebBrowser dependencyObject)
    {
        if (dependencyObject is null)
        {
            throw new ArgumentNullException(nameof(dependencyObject));
        }

        return (bool)dependencyObject.GetValue(LaunchDefaultBrowserProperty);
    }

    private static void OnNavigationPropertyChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        // The behavior is created once per browser; later changes find it already stored and skip
        // this step.
        if (dependencyObject is System.Windows.Controls.WebBrowser browser &&
            null == dependencyObject.GetValue(WebBrowserNavigationBehaviourProperty))
        {
            dependencyObject.SetValue(WebBrowserNavigationBehaviourProperty,
                new WebBrowserNavigationBehavior(browser));
        }
    }

    private static void OnSourceUriChanged(DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is not System.Windows.Controls.WebBrowser browser)
        {
            return;
        }

        OnNavigationPropertyChanged(dependencyObject, e);

        // A null address clears the browser at once. Any pending check is left to finish and is
        // discarded, because its address no longer matches.
        if (e.NewValue is null)
        {
            browser.Source = null;
            return;
        }

        var newUri = (Uri)e.NewValue;
        // Aborting the previous request first keeps at most one stored request per browser.
        CancelSourceUriValidation(browser);
        WebRequest? client = null;

        try
        {
            // Schemes other than file, http and https match neither branch, so such an address
            // causes no navigation.
            if (newUri.Scheme == Uri.UriSchemeFile)
            {
                // A missing file leads to no navigation and leaves the previous page in place.
                if (File.Exists(newUri.LocalPath))
                {
                    OnSourceUriValidationComplete(browser, newUri, null, null);
                }
            }
            else if (newUri.Scheme == Uri.UriSchemeHttp || newUri.Scheme == Uri.UriSchemeHttps)
            {
                client = WebRequest.Create(newUri);
                // The request is stored before it is sent, so a later change of SourceUri can find
                // and abort it.
                browser.SetValue(SourceUriValidationRequestProperty, client);

                if (client is HttpWebRequest httpClient)
                {
                    // The request sends the current user's default credentials along with
                    // browser-like Accept and User-Agent headers.
                    httpClient.UseDefaultCredentials = true;
                    httpClient.Accept = "text/html, application/xhtml+xml, */*";
                    httpClient.UserAgent = "Mozilla/5.0";
                }

                // The callback runs off the UI thread, so each result is posted to the browser's
                // dispatcher before any browser property is touched.
                client.BeginGetResponse(result =>
                {
                    try
                    {
                        WebResponse response;

                        // Only getting a response matters; the response is disposed unread once
                        // the completion has been queued.
                        using (response = client.EndGetResponse(result))
                        {
                            browser.Dispatcher.BeginInvoke(() => OnSourceUriValidationComplete(browser, newUri, client, null));
                        }
                    }
                    catch (WebException ex)
                    {
                        // A WebException, which an aborted request also produces, is passed on,
                        // and the completion drops it if SourceUri has since moved on.
                        browser.Dispatcher.BeginInvoke(() => OnSourceUriValidationComplete(browser, newUri, client, ex));
                    }
                }, null);
            }
        }
        catch (InvalidOperationException ex)
        {
            // Errors thrown while the request is being started are handled on the current thread
            // and clear the browser in the same way.
            OnSourceUriValidationComplete(browser, newUri, client, ex);
        }
    }

    private static void CancelSourceUriValidation(System.Windows.Controls.WebBrowser browser)
    {
        if (browser is null)
        {
            throw new ArgumentNullException(nameof(browser));
        }

        var request = (WebRequest)browser.GetValue(SourceUriValidationRequestProperty);

        if (request is null)
        {
            return;
        }

        try
        {
            request.Abort();
        }
        finally
        {
            // The stored request is cleared even if Abort throws.
            browser.ClearValue(SourceUriValidationRequestProperty);
        }
    }

    private static void OnSourceUriValidationComplete(System.Windows.Controls.WebBrowser browser, Uri sourceUri,
        WebRequest? validationRequest, Exception? validationException)
    {
        if (browser is null)
        {
            throw new ArgumentNullException(nameof(browser));
        }

        if (sourceUri is null)
        {
            throw new ArgumentNullException(nameof(sourceUri));
        }

        try
        {
            // Stale results are ignored; for example, a slow response for page A that arrives
            // after SourceUri became B does nothing.
            if (GetSourceUri(browser) != sourceUri)
            {
                return;
            }

            if (validationException is null)
            {
                try
                {
                    var lastSource = browser.Source;
                    browser.Source = sourceUri;

                    // Uri equality ignores the fragment but AbsoluteUri keeps it, so this holds
                    // only for addresses such as page#a followed by page#b; Refresh is then called
                    // after the assignment.
                    if (lastSource == sourceUri && lastSource?.AbsoluteUri != sourceUri.AbsoluteUri)
                    {
                        browser.Refresh();
                    }
                }
                catch
                {
                }
            }
            else
            {
                // A failed check blanks the browser instead of keeping the previous page.
                browser.Source = null;
            }
        }
        finally
        {
            // The value is cleared only when it is still this result's request, so a newer request
            // stored by a later change is kept. For file addresses both sides are null, and
            // clearing does nothing.
            if (validationRequest == browser.GetValue(SourceUriValidationRequestProperty))
            {
                browser.ClearValue(SourceUriValidationRequestProperty);
            }
        }
    }
}
