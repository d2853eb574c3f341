/*
 * A toast window that follows the current UI culture's reading direction and is placed by
 * WindowUtils.PositionToast after its native window is created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZENLAVO.Properties;
using ZENLAVO.Utils;
using Util = RalviDor.Utils;

namespace ZENLAVO.Toast {
    public partial class TrialToast :Window {
        public TrialToast() {
            // Chosen before InitializeComponent so the loaded XAML content inherits right-to-left
            // or left-to-right layout.
            FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }

        /// <summary>
        /// Called once the window handle exists, so positioning can act on the real window.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            WindowUtils.PositionToast(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

        }
    }
}
