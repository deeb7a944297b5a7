// Plays the Android host and the app: a WebView on the stand-in device, with TeldarelWebView as its
// client, loads each link given on the command line.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Webkit;
using Teldarel;

var links = new List<string>();
var bad = new List<string>();
var taobao = false;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--taobao") taobao = true;
    else if (args[i] == "--bad-cert") bad.Add(args[++i]);
    else links.Add(args[i]);
}
var context = taobao ? new Context(TeldarelMain.TaobaoPackage) : new Context();
var view = new WebView(context);
view.BadCertHosts.UnionWith(bad);
view.SetWebViewClient(new TeldarelWebView());
Console.WriteLine($"TbOpen: {TeldarelMain.TbOpen(context)}");
foreach (var link in links)
{
    view.LoadUrl(link);
    Console.WriteLine(link);
    foreach (var intent in context.Started)
    {
        Console.WriteLine($"  activity: {intent.Action} {intent.Component} {intent.Data}");
    }
    foreach (var dialog in context.Dialogs)
    {
        Console.WriteLine($"  dialog: {dialog.Message} (showing: {dialog.IsShowing})");
    }
    Console.WriteLine($"  page: {view.Url}");
    context.Started.Clear();
    context.Dialogs.Clear();
}
