/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ZENLAVO.Properties;
using ZENLAVO.Utils;
using Util = RalviDor.Utils;

namespace ZENLAVO.Panels
{
	public partial class AS_On_ActivateFromTrial : UserControl
	{
		public AS_On_ActivateFromTrial()
		{
			InitializeComponent();
		}
	}
}
