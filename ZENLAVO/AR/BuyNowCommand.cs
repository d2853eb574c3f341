/*
 * WPF command for buying: it submits telemetry, builds a store query from the brand ID and license
 * SKU, opens it in the default browser, then sends a tracking-pixel request.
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
	public class BuyNowCommand :
		ICommand
	{
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			App.TelemSrc.Submit(TelemSubType.Usr_BuyNow_Clicked);
			//this is coming from the customer support site
			string argVals = string.Format("oem={0}", HttpUtility.UrlEncode(new ProductData().BrandID));

			string sku = LicenseManager.Manager.SKU;
			// Both values are URL-encoded, so spaces or ampersands in a SKU cannot break the query
			// string.
			argVals += string.Format("&sku={0}", HttpUtility.UrlEncode(sku));
			Process.Start(string.Format("https://store.vendor.example/renew/product/buynow.html?{0}", argVals));

			Utils.TrackingPixel.SendGetRequest(Utils.TrackingPixel.eTrackingPixelType.eBUY_NOW);
		}

		public event EventHandler CanExecuteChanged = delegate { };
	}
}
