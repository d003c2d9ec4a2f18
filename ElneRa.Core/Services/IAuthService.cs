/*
 * Declares login and logout through a WPF WebView2 control, plus the current identity and offline
 * accounts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElneRa.Core.Models;
using Microsoft.Web.WebView2.Wpf;

namespace ElneRa.Core.Services
{
    public interface IAuthService
    {
        Identity Identity { get; }
        Task<Identity> Login(WebView2 webView);
        Task Logout(WebView2 view2);
        List<OfflineAccount> OfflineAccounts { get; }
    }
}
