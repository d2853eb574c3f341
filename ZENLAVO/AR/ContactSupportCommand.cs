/*
 * WPF command that submits a support-contact telemetry event and opens the support page, passing
 * the brand ID and license SKU as URL-encoded query parameters.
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
	public class ContactSupportCommand :
		ICommand
	{
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			App.TelemSrc.Submit(TelemSubType.Usr_Support_Contact);
			//this is coming from the customer support site
			string argVals = string.Format("oem={0}", HttpUtility.UrlEncode(new ProductData().BrandID));

			string sku = LicenseManager.Manager.SKU;
			argVals += string.Format("&sku={0}", HttpUtility.UrlEncode(sku));
			// Process.Start on a URL hands it to the shell, which opens the default browser.
			Process.Start(string.Format("https://store.vendor.example/renew/product/support.html?{0}", argVals));
		}

		public event EventHandler CanExecuteChanged = delegate { };
	}
}
