/*
 * A TextBlock that replaces its content with one clickable link whenever its Hyperlink property
 * changes. The property holds either an address or "label*|*address"; the label is used only when
 * Text is empty. On click, navigation is limited to absolute http or https URIs, a confirmation
 * message is shown unless the last profile's "rsid_warn_enabled" preference parses as true, and
 * the address is then opened through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using AGATHA_Library;
using AGATHA_Services;

namespace AGATHA_ResultViews.Table
{
    public class HyperlinkTextBlock : TextBlock
    {
        public static readonly DependencyProperty HyperlinkProperty =
            DependencyProperty.Register("Hyperlink", typeof(string), typeof(HyperlinkTextBlock), 
                new PropertyMetadata(null, OnPropertyChangedCallback));

        public string Hyperlink
        {
            get { return (string)GetValue(HyperlinkProperty); }
            set { SetValue(HyperlinkProperty, value); }
        }

        /// <summary>
        /// Runs only when Hyperlink changes, so setting Text afterwards does not rebuild the link.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var hyperlinkTextblock = d as HyperlinkTextBlock;
            var value = hyperlinkTextblock?.Hyperlink;
            // A null or empty value leaves the block's current content untouched.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            var text = hyperlinkTextblock.Text;
            var address = hyperlinkTextblock.Hyperlink;
            var pieces = value.Split(new[] { "*|*" }, System.StringSplitOptions.None);

            // With no Text, the value must carry both parts; for example "label*|*address" gives
            // the text "label" and the address "address", while a value without the separator
            // builds nothing.
            if (string.IsNullOrEmpty(text))
            {
                if (pieces.Length < 2)
                {
                    return;
                }
                else
                {
                    text = pieces[0];
                    address = pieces[1];
                }
            }
            // When Text is set, a two-part value still takes its address from the second piece;
            // any other piece count uses the whole value as the address.
            if (pieces.Length == 2)
            {
                address = pieces[1];
            }
            var link = new Hyperlink {NavigateUri = new System.Uri(address)};
            hyperlinkTextblock.IsHyphenationEnabled = true;
            link.RequestNavigate += Hyperlink_RequestNavigate;
            link.Inlines.Add(text);
            // Clearing first replaces the previous link instead of adding a second one on each
            // change.
            hyperlinkTextblock.Inlines.Clear();
            hyperlinkTextblock.Inlines.Add(link);
        }

        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Null, relative or non-http(s) URIs are marked handled and nothing is opened.
            if (e.Uri == null || !e.Uri.IsAbsoluteUri
                || (e.Uri.Scheme != System.Uri.UriSchemeHttp && e.Uri.Scheme != System.Uri.UriSchemeHttps))
            {
                e.Handled = true;
                return;
            }

            var cfgService = new ConfigurationService();
            var lastProfile = cfgService.GetGlobalSetting("last.profile", null);
            cfgService.CurrentProfile = lastProfile;
            // Defaults to false, and TryParse leaves it false when the setting is missing or not a
            // boolean, so the message shows unless the preference is explicitly true.
            bool pref = false;
            if(!string.IsNullOrEmpty(lastProfile))
            {
                bool.TryParse(cfgService
                       .GetCurrentProfileSetting("rsid_warn_enabled", "preferences"), out pref);
            }
            // prefs
            if (!pref)
            {
                var dialogService = new DialogService();
                dialogService.ShowMessage("Please verify that the Genome Builds match for both assays", "RSID",
                    DialogButtons.OK, true);
            }
            // Opens the absolute URI with the system's default handler and marks the event handled
            // so WPF does not navigate as well.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
