using Android.Content;
using Android.Webkit;
using System;
using Android.Net.Http;
using Android.Graphics;
using Android.App;

namespace Teldarel
{
    /// <summary>
    /// 自定义方法
    /// </summary>
    public static class TeldarelMain
    {
        /// <summary>
        /// 淘宝包名
        /// </summary>
        public static readonly string TaobaoPackage = "com.taobao.taobao";

        /// <summary>
        /// 淘宝是否已安装（-1 未检查）
        /// </summary>
        static int tbOpen = -1;
        /// <summary>
        /// 淘宝是否存在，已安装
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool TbOpen(Context context)
        {
            // -1 means not yet checked. The first call queries the package manager, and later
            // calls reuse the stored 1 or 0 for the life of the process, so an install or removal
            // after that first call is not noticed.
            if (TeldarelMain.tbOpen == -1)
            {
                tbOpen = IsExistPackage(context, TeldarelMain.TaobaoPackage) ? 1 : 0; 
            }
            return tbOpen == 1;
        }
        /// <summary>
        /// 包是否存在
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packageName"></param>
        /// <returns></returns>
        private static bool IsExistPackage(Context context, string packageName)
        {
            // A null or empty name returns false without querying the package manager.
            if (string.IsNullOrEmpty(packageName)) return false;
            try
            {
                // No flags: a package that was removed but kept its data is not matched, so that
                // case counts as missing.
                // This throws when the package is unknown. The catch turns that, and any other
                // failure, into false.
                context.PackageManager.GetApplicationInfo(packageName, 0);
                return true;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// 自定义WebViewClient，作用于控制网页跳转
    /// </summary>
    public class TeldarelWebView : WebViewClient
    {
        /// <summary>
        /// The same dialog instance is shared by OnPageStarted, which creates it, and
        /// OnPageFinished, which dismisses it.
        /// </summary>
        [Obsolete]
        ProgressDialog? progressDialog;

        public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
        {
            // Returning true stops the WebView from loading the URL itself, and returning false
            // lets it load normally. "http" also matches https links.
            var url = request.Url.ToString();
            //taobao.com
            if (url.StartsWith("http") && url.IndexOf("taobao.com") > 0)
            {
                //是否进入淘宝
                if (TeldarelMain.TbOpen(view.Context))
                {
                    Intent intent = new Intent();
                    intent.SetAction("android.intent.action.VIEW");
                    intent.AddCategory("android.intent.category.LAUNCHER");
                    intent.SetClassName(TeldarelMain.TaobaoPackage, "com.taobao.browser.BrowserActivity");
                    intent.SetData(request.Url);
                    view.Context.StartActivity(intent);
                    // For coupon links, once the app has been started, the WebView also steps back
                    // one entry in its history.
                    if (url.IndexOf("uland.taobao.com/coupon") > 0)
                    {
                        view.GoBack();
                    }
                    return true;
                }
                else { return false; }
            }
            //tbopen://
            else if (url.StartsWith("tbopen://"))
            {
                // tbopen links are consumed and nothing is opened.
                return true;
            }
            //taobao://
            else if (url.StartsWith("taobao://"))
            {
                // Returns true whether or not the app is installed, so the WebView never tries to
                // load the custom scheme itself.
                if (TeldarelMain.TbOpen(view.Context))
                {
                    Intent intent = new Intent();
                    intent.SetAction("android.intent.action.VIEW");
                    intent.AddCategory("android.intent.category.LAUNCHER");
                    intent.SetClassName(TeldarelMain.TaobaoPackage, "com.taobao.tao.TBMainActivity");
                    intent.SetData(request.Url);
                    view.Context.StartActivity(intent);
                }
                return true;
            }
            // Any other URL gets the default WebViewClient handling.
            return base.ShouldOverrideUrlLoading(view, request);
        }
        /// <summary>
        /// This is the older string overload with the same rules as above. Here the URL text is
        /// parsed with Uri.Parse for the intent data.
        /// </summary>
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView? view, string? url)
        {
            //taobao.com
            if (url.StartsWith("http") && url.IndexOf("taobao.com") > 0)
            {
                //是否进入淘宝
                if (TeldarelMain.TbOpen(view.Context))
                {
                    Intent intent = new Intent();
                    intent.SetAction("android.intent.action.VIEW");
                    intent.AddCategory("android.intent.category.LAUNCHER");
                    intent.SetClassName(TeldarelMain.TaobaoPackage, "com.taobao.browser.BrowserActivity");
                    intent.SetData(Android.Net.Uri.Parse(url));
                    view.Context.StartActivity(intent);
                    if (url.IndexOf("uland.taobao.com/coupon") > 0)
                    {
                        view.GoBack();
                    }
                    return true;
                }
                else { return false; }
            }
            //tbopen://
            else if (url.StartsWith("tbopen://"))
            {
                return true;
            }
            //taobao://
            else if (url.StartsWith("taobao://"))
            {
                if (TeldarelMain.TbOpen(view.Context))
                {
                    Intent intent = new Intent();
                    intent.SetAction("android.intent.action.VIEW");
                    intent.AddCategory("android.intent.category.LAUNCHER");
                    intent.SetClassName(TeldarelMain.TaobaoPackage, "com.taobao.tao.TBMainActivity");
                    intent.SetData(Android.Net.Uri.Parse(url));
                    view.Context.StartActivity(intent);
                }
                return true;
            }
            return base.ShouldOverrideUrlLoading(view, url);
        }
        //ssl
        public override void OnReceivedSslError(WebView? view, SslErrorHandler? handler, SslError? error)
        {
            // Cancelling the handler stops the page load instead of proceeding past the
            // certificate error.
            handler?.Cancel();
        }
        //页面载入中
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // A new dialog is created only when none exists or the previous one is no longer
            // showing. This keeps repeated OnPageStarted calls, as during redirects, from stacking
            // dialogs.
            if (progressDialog == null || !progressDialog.IsShowing)
            {
                progressDialog = ProgressDialog.Show(view.Context, null, "优惠券正在玩命赶来...");
            }
        }
        //页面载入完成
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // Closes the dialog that OnPageStarted stored in the shared field.
            progressDialog.Dismiss();
        }
    }
}
