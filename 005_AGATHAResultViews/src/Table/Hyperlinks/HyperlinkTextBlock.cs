/*
 * A TextBlock that renders a clickable link built from its Hyperlink property. Setting the
 * property replaces the block's inlines with one Hyperlink element. Clicking the link opens
 * absolute http or https addresses through the shell. Before opening, it shows a genome build
 * reminder unless the current profile's rsid_warn_enabled preference parses as true.
 */
using AGATHA_Services;
using DataAccess.Services;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace AGATHA_ResultViews.Table.Hyperlinks
{
    public class HyperlinkTextBlock : TextBlock
    {
        public static readonly DependencyProperty HyperlinkProperty =
            DependencyProperty.Register(
            "Hyperlink",
            typeof(string),
            typeof(HyperlinkTextBlock),
            new PropertyMetadata(
                null,
                OnPropertyChangedCallback));

        public string Hyperlink
        {
            get { return (string)GetValue(HyperlinkProperty); }
            set { SetValue(HyperlinkProperty, value); }
        }

        /// <summary>
        /// Runs only on value changes. A value may take the form "label*|*address". When Text is
        /// empty, both parts are required and become the link text and address; otherwise nothing
        /// is drawn. When Text is not empty, Text is kept and an exactly two-part value still
        /// supplies the address. Any other value is used whole as the address, and new Uri throws
        /// if it is not absolute.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HyperlinkTextBlock hyperlinkTextBlock = d as HyperlinkTextBlock;

            string hyperlink = (hyperlinkTextBlock)?.Hyperlink;
            if (string.IsNullOrEmpty(hyperlink))
            {
                return;
            }

            string text = hyperlinkTextBlock.Text;
            string uri = hyperlinkTextBlock.Hyperlink;

            string[] split = hyperlink.Split(new string[]{"*|*"}, StringSplitOptions.None);

            if (string.IsNullOrEmpty(text))
            {
                if(split.Length < 2)
                {
                    return;
                }
                else
                {
                    text = split[0];
                    uri = split[1];
                }
            }

            if (split.Length == 2)
            {
                uri = split[1];
            }
           
            Hyperlink link = new Hyperlink()
            {
                NavigateUri = new Uri(uri)
            };

            hyperlinkTextBlock.IsHyphenationEnabled = true;
            link.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

            link.Inlines.Add(text);

            // Clearing first means a new value replaces the old link rather than adding a second
            // one.
            hyperlinkTextBlock.Inlines.Clear();
            hyperlinkTextBlock.Inlines.Add(link);
        }

        /// <summary>
        /// Anything other than an absolute http or https address is marked handled and is not
        /// opened.
        /// </summary>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Uri target = e.Uri;
            if (target == null || !target.IsAbsoluteUri ||
                (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
            {
                e.Handled = true;
                return;
            }

            ConfigurationService configurationService = new ConfigurationService();
            string currentProfile = configurationService.GetGlobalSetting("last.profile", null);
            configurationService.CurrentProfile = currentProfile;

            // Stays false with no last profile or an unparsable setting, so the reminder shows in
            // those cases.
            bool enabled = false;
            if (!string.IsNullOrEmpty(currentProfile))
            {
                bool.TryParse(configurationService.GetCurrentProfileSetting("rsid_warn_enabled", "preferences"), out enabled);
            }

            if (!enabled)
            {
                DialogService myDialog = new DialogService();
                myDialog.ShowMessage("Please verify that the Genome Builds match for both assays", "RSID", DialogButtons.Ok, true);
            }
            Process.Start(new ProcessStartInfo(target.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
