// Stand-in for the Android device and its WebView (the host), which can't run here and which no
// registry serves: only the members that src/, the example and the tests call.
using System;
using System.Collections.Generic;

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError
    {
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MatchUninstalledPackages = 0x2000
    }

    public class ApplicationInfo
    {
    }

    public class PackageManager
    {
        readonly HashSet<string> installed;
        public PackageManager(IEnumerable<string> installed) { this.installed = new HashSet<string>(installed); }

        /// <summary>
        /// Packages removed with their data kept
        /// </summary>
        public HashSet<string> Kept { get; } = new HashSet<string>();

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (!installed.Contains(packageName) && !(flags.HasFlag(PackageInfoFlags.MatchUninstalledPackages) && Kept.Contains(packageName)))
            {
                // Android throws PackageManager.NameNotFoundException here, whereas this stub
                // throws a plain Exception.
                throw new Exception(packageName + " is not installed");
            }
            return new ApplicationInfo();
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        public string? Action;
        public List<string> Categories = new List<string>();
        public string? Component; // package/class
        public Android.Net.Uri? Data;

        public void SetAction(string action) { Action = action; }
        public void AddCategory(string category) { Categories.Add(category); }
        public void SetClassName(string packageName, string className) { Component = packageName + "/" + className; }
        public void SetData(Android.Net.Uri? data) { Data = data; }
    }

    /// <summary>
    /// The device: its installed packages, the activities started and the dialogs shown
    /// </summary>
    public class Context
    {
        public Context(params string[] installed) { PackageManager = new Android.Content.PM.PackageManager(installed); }

        public Android.Content.PM.PackageManager PackageManager { get; }
        public List<Intent> Started { get; } = new List<Intent>();
        public List<Android.App.ProgressDialog> Dialogs { get; } = new List<Android.App.ProgressDialog>();

        public void StartActivity(Intent intent)
        {
            // Only the package part of Component is checked, with no flags. Android also resolves
            // an intent by its action, data and categories, while here an intent without Component
            // throws NullReferenceException.
            try { PackageManager.GetApplicationInfo(intent.Component!.Split('/')[0], 0); }
            catch (Exception e) { throw new ActivityNotFoundException(e.Message); }
            Started.Add(intent);
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.App
{
    public class ProgressDialog
    {
        public string? Message { get; private set; }
        public bool IsShowing { get; private set; }

        public static ProgressDialog Show(Android.Content.Context context, string? title, string? message)
        {
            var dialog = new ProgressDialog { Message = message, IsShowing = true };
            context.Dialogs.Add(dialog);
            return dialog;
        }

        public void Dismiss() { IsShowing = false; }
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class SslErrorHandler
    {
        public bool Cancelled { get; private set; }
        public void Cancel() { Cancelled = true; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => false;
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView? view, string? url) => false;
        /// <summary>
        /// This does nothing, so the page still gets recorded. Android's default implementation
        /// cancels the handler.
        /// </summary>
        public virtual void OnReceivedSslError(WebView? view, SslErrorHandler? handler, Android.Net.Http.SslError? error) { }
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView
    {
        readonly List<string> history = new List<string>();
        WebViewClient client = new WebViewClient();

        public WebView(Android.Content.Context context) { Context = context; }

        public Android.Content.Context Context { get; }
        /// <summary>
        /// Hosts whose certificate is bad
        /// </summary>
        public HashSet<string> BadCertHosts { get; } = new HashSet<string>();
        public string? Url => history.Count > 0 ? history[history.Count - 1] : null;

        public void SetWebViewClient(WebViewClient client) { this.client = client; }

        public void LoadUrl(string url)
        {
            // Every callback runs synchronously inside LoadUrl, whereas a real WebView loads the
            // page asynchronously.
            if (client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url)))) return;
            client.OnPageStarted(this, url, new Android.Graphics.Bitmap());
            var handler = new SslErrorHandler();
            if (url.StartsWith("https://") && BadCertHosts.Contains(new System.Uri(url).Host))
            {
                client.OnReceivedSslError(this, handler, new Android.Net.Http.SslError());
            }
            client.OnPageFinished(this, url);
            if (!handler.Cancelled) history.Add(url);
        }

        public void GoBack()
        {
            if (history.Count > 1) history.RemoveAt(history.Count - 1);
        }

        record Request(Android.Net.Uri Url) : IWebResourceRequest;
    }
}
