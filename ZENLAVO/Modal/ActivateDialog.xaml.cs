/*
 * Modal dialog that follows the UI culture's text direction and returns the user's choice to its
 * caller through DialogResult.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ZENLAVO;

namespace ZENLAVO.Modal
{
	/// <summary>
	/// Interaction logic for ActivateDialog.xaml
	/// </summary>
	public partial class ActivateDialog : Window
	{
		public ActivateDialog()
		{
			// Set before InitializeComponent, so the markup is built with the culture's direction
			// already in place.
			this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
			InitializeComponent();
		}
		
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void Activate_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}
