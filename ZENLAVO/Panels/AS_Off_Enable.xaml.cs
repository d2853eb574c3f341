/*
 * Code-behind for a WPF user control; the constructor only builds the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ZENLAVO.Properties;
using ZENLAVO.Toast;
using ZENLAVO.Utils;

namespace ZENLAVO.Panels {
	public partial class AS_Off_Enable :UserControl {
		public AS_Off_Enable() {
			InitializeComponent();
		}
	}
}
