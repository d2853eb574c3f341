/*
 * WPF command for renewing: it submits telemetry, builds a query from the URL-encoded brand ID and
 * license SKU, and opens the store renewal page in the default browser.
 */
using AR.Telemetry;
using License;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows.Input;
using ZACSCommon;

namespace ZENLAVO.AR
{
	public class RenewSubscriptionCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            App.TelemSrc.Submit(TelemSubType.Usr_Renew_Clicked);
            //this is coming from the customer support site
            string argVals = string.Format("oem={0}", HttpUtility.UrlEncode(new ProductData().BrandID));

            // The SKU is read from the shared LicenseManager on every execution, so the link uses
            // the license currently loaded.
            string sku = LicenseManager.Manager.SKU;
            argVals += string.Format("&sku={0}", HttpUtility.UrlEncode(sku));
            Process.Start(string.Format("https://store.vendor.example/renew/product/renew.html?{0}", argVals));
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
