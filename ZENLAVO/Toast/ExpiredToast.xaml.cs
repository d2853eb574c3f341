/*
 * A toast window that mirrors its layout for right-to-left UI cultures and lets
 * WindowUtils.PositionToast place it once its native window exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZENLAVO.Panels;
using ZENLAVO.Properties;
using ZENLAVO.Utils;
using Util = RalviDor.Utils;

namespace ZENLAVO.Toast {
    public partial class ExpiredToast :Window {
        public ExpiredToast() {
            // Set before InitializeComponent so the XAML content is built under the culture's
            // reading direction.
            FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the window handle is created, which placement depends on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            WindowUtils.PositionToast(this);
        }
    }
}
