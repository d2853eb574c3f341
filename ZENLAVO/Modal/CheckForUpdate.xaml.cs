/*
 * Window that, when first activated, asks the StateManager in its DataContext to check for
 * updates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ZENLAVO.Modal
{
	/// <summary>
	/// Interaction logic for CheckForUpdate.xaml
	/// </summary>
	public partial class CheckForUpdate : Window
	{
		/// <summary>
		/// Keeps later activations of the window from starting the check again.
		/// </summary>
		private bool processed;
		
		
		public CheckForUpdate()
		{
			this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
			InitializeComponent();
		}

		protected override void OnActivated(EventArgs e)
		{
			if ( processed )
			{
				return;
			}
			processed = true;
			(( StateManager ) this.DataContext).CheckForUpdate();
		}
	}
}
