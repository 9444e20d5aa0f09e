/*
 * Connects a WPF WebBrowser control to attached properties. On load and on each navigation it
 * reaches the control's hidden ActiveX object by reflection, copies the SuppressErrors value into
 * its Silent flag and hooks NewWindow3 once. When LaunchDefaultBrowser is set, new windows with
 * http or https addresses then open in the system's default browser. After each completed load it
 * writes the loaded address and the document title back into the SourceUri and DocumentTitle
 * properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelviNex.UI.Extensions;

internal class WebBrowserNavigationBehavior
{
    /// <summary>
    /// Set after NewWindow3 is subscribed, so repeated Loaded and Navigated events do not add the
    /// handler again.
    /// </summary>
    private bool _eventsHooked;

    public System.Windows.Controls.WebBrowser Target { get; }

    public WebBrowserNavigationBehavior(System.Windows.Controls.WebBrowser target)
    {
        Target = target ?? throw new ArgumentNullException(nameof(target));

        // Weak subscriptions let the control's events reach this object without the control
        // holding a strong reference to it.
        WeakEventManager<System.Windows.Controls.WebBrowser, RoutedEventArgs>.AddHandler(target, nameof(target.Loaded), OnTargetLoaded);
        WeakEventManager<System.Windows.Controls.WebBrowser, NavigationEventArgs>.AddHandler(target, nameof(target.Navigated), OnTargetNavigated);
        WeakEventManager<System.Windows.Controls.WebBrowser, NavigationEventArgs>.AddHandler(target, nameof(target.LoadCompleted), OnTargetLoadCompleted);
    }

    private void OnTargetLoaded(object sender, RoutedEventArgs e)
    {
        UpdateActiveXInstance();
    }

    private void OnTargetNavigated(object sender, NavigationEventArgs e)
    {
        UpdateActiveXInstance();
    }

    private void OnTargetLoadCompleted(object sender, NavigationEventArgs e)
    {
        // Writes only when the address differs, and SetCurrentValue leaves any binding on the
        // property in place.
        if (e.Uri != WebBrowser.GetSourceUri(Target))
        {
            Target.SetCurrentValue(WebBrowser.SourceUriProperty, e.Uri);
        }

        try
        {
            // If reading the title through the dynamic document throws, the title keeps its
            // previous value.
            Target.SetCurrentValue(WebBrowser.DocumentTitleProperty, ((dynamic)Target.Document).title);
        }
        catch
        {
            // Ignore
        }
    }

    private void UpdateActiveXInstance()
    {
        dynamic ax = typeof(System.Windows.Controls.WebBrowser).InvokeMember(
            "ActiveXInstance",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic,
            null, Target, null);

        // On null nothing is set, and the next Loaded or Navigated event tries again.
        if (ax == null)
        {
            return;
        }

        ax.Silent = WebBrowser.GetSuppressErrors(Target);

        if (!_eventsHooked)
        {
            dynamic events = ax;

            events.NewWindow3 += new NewWindow3Delegate(OnNewWindow);

            _eventsHooked = true;
        }
    }

    private delegate void NewWindow3Delegate(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    private void OnNewWindow(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
    {
        if (!WebBrowser.GetLaunchDefaultBrowser(Target))
        {
            return;
        }

        // Validate URL's scheme
        if (!Uri.TryCreate(bstrUrl, UriKind.Absolute, out var url) || !IsUrlSchemeSafe(url.Scheme))
        {
            return;
        }
        
        // Cancel is set only after both checks pass, so any other scheme or a disabled
        // LaunchDefaultBrowser leaves the new window to the control.
        Cancel = true;

        // Launch default browser
        var psi = new ProcessStartInfo
        {
            FileName = bstrUrl,
            UseShellExecute = true
        };

        try
        {
            // With shell execute the URL opens in its registered handler, and a Win32Exception is
            // shown in a message box instead of propagating.
            Process.Start(psi);
        }
        catch (Win32Exception ex)
        {
            MessageBox.Show(ex.Message, "Web Browser", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private static bool IsUrlSchemeSafe(string? scheme)
    {
        // List of allowed schemes
        return 
            scheme == Uri.UriSchemeHttp || 
            scheme == Uri.UriSchemeHttps;
    }
}
