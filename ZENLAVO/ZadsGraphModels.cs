/*
 * Declares model classes that pair ViewModelBroker with an interface each; none declares members,
 * so each relies on ViewModelBroker for all of them.
 */
using System.ComponentModel;
using License;
using ZACSCommon;

namespace ZENLAVO
{
	public class ProductData : ViewModelBroker, License.IProductData
	{

	}

	public class StateSettings : ViewModelBroker, IStateSettings, System.ComponentModel.INotifyPropertyChanged
	{

	}

	public class LicenseConfig : ViewModelBroker, License.ILicenseConfig
	{

	}

	public class ICMSettings : ViewModelBroker, ZENLAVO.Utils.IICMSettings
	{

	}

	public class ZUPLoadSetting : ViewModelBroker, IZUPLoadSetting
	{

	}
}
