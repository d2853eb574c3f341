using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

using ZENLAVO;
using ZACSCommon;

namespace ZENLAVO
{
	/// <summary>
	/// Provide access to embedded strings and resources.
	/// </summary>
	public class Resourcestore : ZACSCommon.Resourcestore
	{
		/// <summary>
		/// Holds the BrandID whose culture and partner resources were last applied, so later
		/// instances for that brand skip SetCulture's work. It is static, so it is shared by every
		/// Resourcestore and its subclasses.
		/// </summary>
		private static string _GlobalCultureSetForBrandID = null;

		private ProductData _productData = new ProductData();

		private string _ProductName;
		public string ProductName
		{
			get
			{
				if (_ProductName == null)
				{
					// Loaded once per instance and cached. A blank branded string falls back to
					// the DEFAULT key, so a brand only needs entries it overrides.
					_ProductName = LoadString("IDS_GLOBAL_PRODUCTNAME_" + _productData.BrandID);
					if (string.IsNullOrWhiteSpace(_ProductName))
					{
						_ProductName = LoadString("IDS_GLOBAL_PRODUCTNAME_DEFAULT");
					}
					Logger.Info("Loaded ProductName == {0}", _ProductName);
				}
				return _ProductName;
			}
		}

		private string _BrandName;
		public string BrandName
		{
			get
			{
				if (_BrandName == null)
				{
					// Same lazy lookup as ProductName: branded key first, then the DEFAULT key
					// when the branded one is null or whitespace.
					_BrandName = LoadString("IDS_GLOBAL_BRANDNAME_" + _productData.BrandID);
					if (string.IsNullOrWhiteSpace(_BrandName))
					{
						_BrandName = LoadString("IDS_GLOBAL_BRANDNAME_DEFAULT");
					}
					Logger.Info("Loaded BrandName == {0}", _BrandName);
				}
				return _BrandName;
			}
		}

		/// <summary>
		/// Loads an icon, according to BrandID specified within ZACS
		/// </summary>
		/// <param name="ID"></param>
		/// <returns></returns>
		protected Icon LoadBrandedIcon(string ID)
		{
			// A blank BrandID skips the branded lookup entirely, so "ID_" is never requested.
			if (!string.IsNullOrWhiteSpace(_productData.BrandID))
			{
				// If brandID is not empty, try to load the associated branded icon
				var icon = LoadIcon(ID + "_" + _productData.BrandID);
				if (icon != null)
				{
					// we retrieved branded icon, return it
					return icon;
				}
				// Otherwise continue execution, to load the default icon
			}
			//otherwise, load generic icon
			return LoadIcon(ID);
		}

		/// <summary>
		/// The base gets the culture from App, so App.Current must already be the running App when
		/// any Resourcestore is built, including the tray's Resources.
		/// </summary>
		public Resourcestore() : base(new ResourceManager("ZENLAVO.Resources.LocRes", typeof(App).Assembly), 
			((App)App.Current).GetCulture())
		{
			// Runs on every construction, but the static brand guard makes the global culture and
			// dictionary changes happen once per BrandID.
			SetCulture(ForcedCulture);
		}

		/// <summary>
		/// Forces culture at the start of the application
		/// Changes the UI culture of the app, since it can be difference among various cultures (rtl/ltr)
		/// </summary>
		/// <param name="culture"></param>
		private void SetCulture(CultureInfo culture)
		{
			// OverrideMetadata on the same property and type throws if called twice. This guard
			// keeps the override to the first call per brand. A BrandID change would reach it
			// again.
			if (_GlobalCultureSetForBrandID != StateManager.Instance.Settings.BrandID)
			{
				// With no forced culture, the thread and WPF language stay as they are, but
				// branding and culture settings still load.
				if (culture != null)
				{
					Logger.Info("Forcing Culture to: {0}", culture.TwoLetterISOLanguageName);

					Thread.CurrentThread.CurrentCulture = culture;
					Thread.CurrentThread.CurrentUICulture = culture;

					// The defaults make threads created later inherit the forced culture too, not
					// only the current one.
					CultureInfo.DefaultThreadCurrentCulture = culture;
					CultureInfo.DefaultThreadCurrentUICulture = culture;

					// WPF elements take their Language from this metadata default, not from the
					// thread culture, so formatting and RTL would ignore the forced culture
					// without it.
					FrameworkElement.LanguageProperty.OverrideMetadata(
							typeof(FrameworkElement),
							new FrameworkPropertyMetadata(
									XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

					// required by WPF since 4.5
					FrameworkContentElement.LanguageProperty.OverrideMetadata(
							typeof(TextElement),
							new FrameworkPropertyMetadata(
									System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
				}

				// Branding must load before culture settings: loadCultureSettings edits
				// MergedDictionaries[0], which is also edited here.
				loadPartnerResources();
				loadCultureSettings();

				// Recorded only after loading, so an exception thrown above leaves the brand
				// unmarked and a later construction retries.
				_GlobalCultureSetForBrandID = StateManager.Instance.Settings.BrandID;
			}
		}

		/// <summary>
		/// Loads splash screen description and action button descriptions
		/// </summary>
		private void loadPartnerResources()
		{
			ResourceDictionary resourceDictionary;
			try
			{
				// Assumes the application's first merged dictionary is the base one. ElementAt
				// throws when none exist, which the catch below reports as a branding failure.
				resourceDictionary = Application.Current.Resources.MergedDictionaries.ElementAt(0);
				// Remove is a no-op for missing keys. Removing first lets Add succeed without a
				// duplicate-key exception when the key already exists.
				resourceDictionary.Remove("XamlProductName");
				resourceDictionary.Remove("XamlBrandName");
				resourceDictionary.Add("XamlProductName", ProductName);
				resourceDictionary.Add("XamlBrandName", BrandName);

				resourceDictionary = new ResourceDictionary();
				// For right-to-left cultures the two absolute orientation keys are swapped, so
				// layout bound to "Left" renders on the right.
				if (Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
				{
					Logger.Info("Switching AbsoluteOrientationLeft because {0}", Thread.CurrentThread.CurrentCulture.TextInfo.ToString());
					resourceDictionary.Add("AbsoluteOrientationLeft", HorizontalAlignment.Right);
					Logger.Info("Switching AbsoluteOrientationRight because {0}", Thread.CurrentThread.CurrentCulture.TextInfo.ToString());
					resourceDictionary.Add("AbsoluteOrientationRight", HorizontalAlignment.Left);
				}
				// Added even when empty (left-to-right cultures), so the dictionary count grows by
				// one on every successful run.
				Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
				Logger.Info("Loaded primitives");

				//try to load Primitives branded
				resourceDictionary = new ResourceDictionary();
				// add product name
				resourceDictionary.Source = new Uri("/ZENLAVO;component/ResourceDictionaries/Primitives_" + _productData.BrandID + ".xaml", UriKind.RelativeOrAbsolute);
				resourceDictionary.Remove("XamlProductName");
				resourceDictionary.Remove("XamlBrandName");
				resourceDictionary.Add("XamlProductName", ProductName);
				resourceDictionary.Add("XamlBrandName", BrandName);
				// For English, the branded implicit styles for these element types are dropped, so
				// the default styles apply.
				if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower().Equals("en"))
				{
					resourceDictionary.Remove(typeof(TextBlock));
					resourceDictionary.Remove(typeof(Window));
					resourceDictionary.Remove(typeof(UserControl));
					resourceDictionary.Remove(typeof(Control));
				}
				// "BI" without a forced culture drops its orientation overrides, keeping the
				// culture-based values from the dictionary added above.
				if ("BI".Equals(_productData.BrandID) && ForcedCulture == null)
				{
					resourceDictionary.Remove("PartnerOrientationLeft");
					resourceDictionary.Remove("PartnerOrientationRight");
					resourceDictionary.Remove("AbsoluteOrientationRight");
					resourceDictionary.Remove("AbsoluteOrientationLeft");
				}

				Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
				Logger.Info("Loaded branding for {0}", _productData.BrandID);
			}
			catch (Exception e)
			{
				// These three brands log a missing branded dictionary at info level. Every other
				// brand logs it as a warning with the exception.
				if (!"ZA".Equals(_productData.BrandID) && !"ZAMM".Equals(_productData.BrandID) && !"ZAQA".Equals(_productData.BrandID))
				{
					// in case referencing dictionary failed to load show exception
					Logger.Warning(string.Format("unable to load branding for {0}", _productData.BrandID), e);
				}
				else
				{
					// in case of ZA the referencing dictionary doesn't exist
					Logger.Info(string.Format("unable to load branding for {0}, default primitives are used.", _productData.BrandID));
				}
			}

			// Separate try, so a failed primitives load does not stop the vector graphics attempt.
			try
			{
				//try to load VectorsGraphicsBranded_[Brand].xaml
				resourceDictionary = new ResourceDictionary();

				// The loaded dictionary is never added to MergedDictionaries, so this only tests
				// that the file loads.
				resourceDictionary.Source = new Uri("/ZENLAVO;component/ResourceDictionaries/VectorGraphicsBranded_" + _productData.BrandID + ".xaml", UriKind.RelativeOrAbsolute);
			}
			catch (Exception e)
			{
				if (!"ZA".Equals(_productData.BrandID) && !"ZAMM".Equals(_productData.BrandID) && !"ZAQA".Equals(_productData.BrandID))
				{
					// in case referencing dictionary failed to load show exception
					Logger.Warning(string.Format("unable to load vector graphics branded for {0}", _productData.BrandID), e);
				}
				else
				{
					// in case of ZA the referencing dictionary doesn't exist
					Logger.Info(string.Format("unable to load vector graphics branded for {0}, default primitives are used.", _productData.BrandID));
				}
			}
		}
		private void loadCultureSettings()
		{

			// English keeps the default button widths, so no width keys are swapped.
			if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
			{
				return;
			}

			// Try to change button width to accommocate localized text
			try
			{
				ResourceDictionary localized = Application.Current.Resources.MergedDictionaries.ElementAt(0);
				// The indexer returns null for a missing key, so a missing NonEN value sets the
				// width key to null rather than throwing.
				object newSmallWidth = localized["RoundedButtonSmallWidthNonEN"];
				object newDefaultWidth = localized["RoundedButtonDefaultWidthNonEN"];
				localized.Remove("RoundedButtonSmallWidth");
				localized.Remove("RoundedButtonDefaultWidth");
				localized.Add("RoundedButtonSmallWidth", newSmallWidth);
				localized.Add("RoundedButtonDefaultWidth", newDefaultWidth);

			}
			catch (Exception e)
			{
				Logger.Error("Unable to load dictionary", e);
			}
		}

	}

	/// <summary>
	/// The ZADSP Datastore scripts
	/// Add scripts in lexical order that are committed to the local ZADSP database.
	/// </summary>
	public class SQLScripts : ZADatastore, ISQLScripts
	{
		/// <summary>
		/// Returns scripts sorted by key.
		/// </summary>
		public Dictionary<string, string> SortedScripts
		{
			get
			{
				var sorted = new Dictionary<string, string>();

				// The number of scripts is read from an embedded count resource. A null or
				// non-positive count yields an empty dictionary.
				int? count = Get<int>(ASSEMBLY, "SQL.za-count.sql", NullInt);

				// A null int? compares false here, so a missing count resource skips the loop.
				if (count > 0)
				{
					for (int i = 1; i <= count; i++)
					{
						// Keys are zero-padded to four digits so that lexical order matches
						// numeric order. For example, 9 becomes "za-0009", which sorts before
						// "za-0010". Above 9999 the padding no longer holds.
						var key = string.Format("za-{0}", i.ToString("D4"));
						var resourceName = string.Format("SQL.za-{0}.sql", i.ToString("D4"));
						var script = Get<string>(ASSEMBLY, resourceName, null)?.Trim();
						if (script == null)
						{
							// A missing script still gets its key, mapped to an empty string, so
							// numbering stays contiguous.
							sorted.Add(key, "");
						}
						else
						{
							sorted.Add(key, script);
						}
					}
				}

				return sorted;
			}
		}
	}
}
