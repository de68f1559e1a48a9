/*
 * Callback given an address and an action taking two strings, which it may call to open the site.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SolreRa;

namespace GARLEZO.Basic.Services.Shell
{
    public delegate void LoginWebSiteCallBack(string url, Action<string, string> doOpenWebSite);
}
