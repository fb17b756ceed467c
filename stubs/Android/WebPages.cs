// Stand-in for Xamarin.Forms.Platform.Android's web view: loads a WebView's source the way the
// phone's browser engine would (a web address over HTTP(S), raising Navigating, which may cancel,
// and Navigated with the real result; HTML shown as it is) and turns the page into text with its
// links for the screen.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class WebPages
    {
        private readonly HttpClient http = new HttpClient(new HttpClientHandler
        {
            CookieContainer = global::Android.Webkit.CookieManager.Instance.Cookies,
            UseCookies = true
        })
        { Timeout = TimeSpan.FromSeconds(30) };

        private readonly ConditionalWeakTable<WebView, LoadedPage> pages = new ConditionalWeakTable<WebView, LoadedPage>();
        private int loading;

        public bool IsLoading => loading > 0;

        /// <summary>Starts loading the web view's source if it changed since the last load.</summary>
        public void Sync(WebView view)
        {
            var page = pages.GetValue(view, _ => new LoadedPage());
            var source = view.Source;
            string key = source switch
            {
                UrlWebViewSource url => "url " + url.Url,
                HtmlWebViewSource html => "html " + html.BaseUrl + "\n" + html.Html,
                _ => null
            };
            if (key == page.SourceKey)
            {
                return;
            }
            page.SourceKey = key;
            page.Version++;
            if (source is HtmlWebViewSource htmlSource)
            {
                page.Show(htmlSource.BaseUrl, htmlSource.Html ?? "");
            }
            else if (source is UrlWebViewSource urlSource && !string.IsNullOrEmpty(urlSource.Url))
            {
                _ = Navigate(view, page, urlSource.Url);
            }
        }

        /// <summary>A tap on a link of the page.</summary>
        public void Follow(WebView view, string url)
        {
            if (pages.TryGetValue(view, out var page))
            {
                page.Version++;
                _ = Navigate(view, page, url);
            }
        }

        /// <summary>The page's lines and links, or a note while it loads.</summary>
        public (IReadOnlyList<string> Lines, IReadOnlyList<(string Text, string Url)> Links, string Url) Get(WebView view)
        {
            pages.TryGetValue(view, out var page);
            return page == null
                ? (Array.Empty<string>(), Array.Empty<(string, string)>(), null)
                : (page.IsLoading ? new[] { "(loading)" } : page.Lines, page.Links, page.Url);
        }

        private async Task Navigate(WebView view, LoadedPage page, string url)
        {
            int version = page.Version;
            var controller = (IWebViewController)view;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }
            loading++;
            page.IsLoading = true;
            string html;
            WebNavigationResult result = WebNavigationResult.Success;
            try
            {
                // Only web addresses over HTTP or HTTPS load in this stub, and any other scheme
                // ends as a Failure page. Android's WebView also loads other schemes, such as file
                // and data.
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    throw new HttpRequestException("net::ERR_UNKNOWN_URL_SCHEME");
                }
                if (!CrossConnectivity.Current.IsConnected)
                {
                    throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                }
                // An error page from the server is still a page: the result is Success.
                using var response = await http.GetAsync(uri);
                html = await response.Content.ReadAsStringAsync();
            }
            catch (TaskCanceledException)
            {
                result = WebNavigationResult.Timeout;
                html = "<p>Webpage not available: the connection timed out.</p>";
            }
            catch (Exception e)
            {
                result = WebNavigationResult.Failure;
                html = $"<p>Webpage not available: {WebUtility.HtmlEncode(e.Message)}</p>";
            }
            finally
            {
                loading--;
                page.IsLoading = false;
            }
            if (version != page.Version)
            {
                return;
            }
            // Each load only replaces the shown page, and this stub keeps no back or forward
            // history. Android's WebView keeps such a history, which Xamarin.Forms uses to go
            // back.
            page.Show(url, html);
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, result));
        }

        /// <summary>The text of an HTML page, one line per block; links become [text].</summary>
        public static string ToText(string html, string baseUrl, List<(string Text, string Url)> links)
        {
            // Script, style and head blocks are cut out and the rest is reduced to text lines, so
            // this stub runs no JavaScript and draws no layout. Android's WebView renders the page
            // and can run its scripts.
            string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<a\b[^>]*?href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", match =>
            {
                string linkText = Clean(Regex.Replace(match.Groups[2].Value, "<[^>]*>", " "));
                string href = WebUtility.HtmlDecode(match.Groups[1].Value);
                if (Uri.TryCreate(baseUrl ?? "", UriKind.Absolute, out var baseUri) && Uri.TryCreate(baseUri, href, out var absolute))
                {
                    href = absolute.ToString();
                }
                if (linkText.Length == 0)
                {
                    linkText = href;
                }
                links?.Add((linkText, href));
                return $"[{linkText}]";
            }, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li\b[^>]*>", "\n- ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|hr)\b[^>]*>|</(p|div|h\d|li|tr|table|ul|ol|form|section|article|header|footer|title)\s*>|<(p|div|h\d|tr|table|form)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            var lines = new List<string>();
            foreach (string line in WebUtility.HtmlDecode(text).Split('\n'))
            {
                string clean = Clean(line);
                if (clean.Length > 0)
                {
                    lines.Add(clean);
                }
            }
            return string.Join("\n", lines);
        }

        private static string Clean(string text) => Regex.Replace(WebUtility.HtmlDecode(text), @"[\s\u00a0]+", " ").Trim();

        private sealed class LoadedPage
        {
            public string SourceKey;
            public int Version;
            public bool IsLoading;
            public string Url;
            public IReadOnlyList<string> Lines = Array.Empty<string>();
            public List<(string Text, string Url)> Links = new List<(string, string)>();

            public void Show(string url, string html)
            {
                Url = url;
                Links = new List<(string, string)>();
                Lines = ToText(html, url, Links).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
