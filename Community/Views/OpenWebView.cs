/*
 * Page whose whole content is a WebView that fills it and loads the given URL string, styled by
 * the ContBack dynamic resource.
 */
using Xamarin.Forms;

namespace Community.Views
{
    /// <summary>
    /// Shows a web page inside the app.
    /// </summary>
    public class OpenWebView : ContentPage
    {
        WebView webView;

        public OpenWebView(string url)
        {
            this.SetDynamicResource(StyleProperty, "ContBack");
            webView = new WebView { Source = url, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            Content = webView;
        }
    }
}
