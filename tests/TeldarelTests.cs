/*
 * Checks TeldarelWebView end to end on the stub device. Each test builds a WebView through Open,
 * then loads links or calls the client's callbacks directly. It then reads view.Url, which is the
 * last page the stub recorded, along with the intents and dialogs the Context collected. Open must
 * run before a test's first TbOpen call, because it clears the answer that TeldarelMain would
 * otherwise keep from earlier tests.
 */
using System;
using System.Reflection;
using Android.Content;
using Android.Webkit;
using Xunit;

namespace Teldarel.Tests
{
    // TbOpen's answer is kept for the whole process, so these tests don't run in parallel.
    [Collection("TbOpen")]
    public class TeldarelTests
    {
        const string A = "https://www.example.org/a";
        const string Coupon = "https://uland.taobao.com/coupon/edetail?e=7";
        const string Tb = "taobao://item.taobao.com/item.htm?id=42";
        const string Browser = "com.taobao.taobao/com.taobao.browser.BrowserActivity";

        static WebView Open(bool taobao)
        {
            // Writing -1 into the private static field lets the next TbOpen call answer from the
            // new view's Context. The first test's third assertion depends on this: after
            // Open(false), TbOpen turns false even though it had answered true.
            typeof(TeldarelMain).GetField("tbOpen", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, -1);
            var view = new WebView(taobao ? new Context(TeldarelMain.TaobaoPackage) : new Context());
            view.SetWebViewClient(new TeldarelWebView());
            return view;
        }

        [Fact]
        public void TbOpenKeepsFirstAnswer()
        {
            Assert.True(TeldarelMain.TbOpen(Open(true).Context));
            Assert.True(TeldarelMain.TbOpen(new Context()));
            Assert.False(TeldarelMain.TbOpen(Open(false).Context));
            Assert.False(TeldarelMain.TbOpen(new Context(TeldarelMain.TaobaoPackage)));
        }

        [Fact]
        public void TaobaoLinkOpensBrowser()
        {
            var view = Open(true);
            view.LoadUrl(A);
            view.LoadUrl("https://www.example.org/b");
            view.LoadUrl("https://item.taobao.com/item.htm?id=1");
            // The item link was overridden, so nothing was added to history and b is still the
            // current page.
            Assert.Equal("https://www.example.org/b", view.Url);
            view.LoadUrl(Coupon);
            // History goes from [A, b] to [A] only when the coupon link is handled. In the stub,
            // only GoBack removes an entry, and the item link left b in place.
            Assert.Equal(A, view.Url);
            // Index 1 is the coupon's intent; index 0 was started for the item link.
            var intent = view.Context.Started[1];
            Assert.Equal("android.intent.action.VIEW", intent.Action);
            Assert.Equal(new[] { "android.intent.category.LAUNCHER" }, intent.Categories);
            Assert.Equal(Browser, intent.Component);
            Assert.Equal(Coupon, intent.Data!.ToString());
        }

        [Fact]
        public void TaobaoSchemeOpensMainAndIsDropped()
        {
            var view = Open(true);
            view.LoadUrl(Tb);
            // Null means the history is still empty, so the scheme link was never recorded as a
            // page.
            Assert.Null(view.Url);
            var intent = Assert.Single(view.Context.Started);
            Assert.Equal("com.taobao.taobao/com.taobao.tao.TBMainActivity", intent.Component);
            Assert.Equal(Tb, intent.Data!.ToString());
        }

        [Fact]
        public void TaobaoMissingLoadsLinkAndDropsScheme()
        {
            var view = Open(false);
            // Kept only satisfies GetApplicationInfo calls that pass MatchUninstalledPackages.
            // StartActivity passes no flags, so any launch would throw ActivityNotFoundException.
            view.Context.PackageManager.Kept.Add(TeldarelMain.TaobaoPackage);
            view.LoadUrl(Coupon);
            view.LoadUrl(Tb);
            Assert.Equal(Coupon, view.Url);
            Assert.Empty(view.Context.Started);
        }

        [Fact]
        public void TbopenSchemeIsDropped()
        {
            var view = Open(true);
            view.LoadUrl("tbopen://x");
            Assert.Null(view.Url);
            Assert.Empty(view.Context.Started);
        }

        [Fact]
        public void OtherLinkLoads()
        {
            var view = Open(true);
            view.LoadUrl(A);
            Assert.Equal(A, view.Url);
            Assert.Empty(view.Context.Started);
        }

        [Fact]
        public void BadCertificateIsNotShown()
        {
            var view = Open(false);
            view.BadCertHosts.Add("bad.example.org");
            view.LoadUrl(A);
            view.LoadUrl("https://bad.example.org/p");
            // The stub records a page only if its SslErrorHandler was cancelled by nobody. The
            // stub base client never cancels, so the bad host's page being missing means
            // TeldarelWebView cancelled it.
            Assert.Equal(A, view.Url);
        }

        [Fact]
        public void LoadingDialogIsDismissedAndReused()
        {
            var view = Open(false);
            // This replaces the client that Open installed, so the test can call the client's
            // callbacks directly on the same instance.
            var client = new TeldarelWebView();
            view.SetWebViewClient(client);
            view.LoadUrl(A);
            var dialog = Assert.Single(view.Context.Dialogs);
            Assert.Equal("优惠券正在玩命赶来...", dialog.Message);
            // A single LoadUrl both created and dismissed the dialog, since the stub runs
            // OnPageStarted and OnPageFinished in one call.
            Assert.False(dialog.IsShowing);
            client.OnPageStarted(view, A, new Android.Graphics.Bitmap());
            client.OnPageStarted(view, A, new Android.Graphics.Bitmap());
            // Two OnPageStarted calls in a row add only one dialog, so the second call did not
            // create another while the first was still showing.
            Assert.Equal(2, view.Context.Dialogs.Count);
            Assert.True(view.Context.Dialogs[1].IsShowing);
        }

        [Fact]
        [Obsolete]
        public void StringOverloadAppliesSameRules()
        {
            var view = Open(true);
            var client = new TeldarelWebView();
            Assert.True(client.ShouldOverrideUrlLoading(view, Coupon));
            Assert.True(client.ShouldOverrideUrlLoading(view, Tb));
            Assert.True(client.ShouldOverrideUrlLoading(view, "tbopen://x"));
            Assert.False(client.ShouldOverrideUrlLoading(view, A));
            // Only the coupon and taobao links started activities; the tbopen link was overridden
            // without starting anything.
            Assert.Equal(2, view.Context.Started.Count);
            Assert.Equal(Browser, view.Context.Started[0].Component);
            // Open(false) resets the kept answer, so the same client now lets the coupon link
            // load.
            Assert.False(client.ShouldOverrideUrlLoading(Open(false), Coupon));
        }
    }
}
