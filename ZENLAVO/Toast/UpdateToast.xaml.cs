/*
 * A toast window that adopts the UI culture's reading direction, is positioned by
 * WindowUtils.PositionToast, and reports acceptance to its caller through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZENLAVO.Properties;
using ZENLAVO.Utils;
using Util = RalviDor.Utils;

namespace ZENLAVO.Toast {
    public partial class UpdateToast :Window {
        public UpdateToast() {
            // Set before InitializeComponent so the XAML content lays out in the culture's
            // direction.
            FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e) {
            WindowUtils.PositionToast(this);
        }

        /// <summary>
        /// Setting DialogResult requires that the window was opened with ShowDialog, which then
        /// returns true; otherwise WPF throws InvalidOperationException.
        /// </summary>
        private void Update_Clicked(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
    }
}
