/*
 * Error window whose closing handler hides it instead of closing it until ConfirmClose is set. The
 * window's own properties, such as ErrorMessage, act as the binding source for its markup.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace ZENLAVO.Modal
{
    /// <summary>
    /// Interaction logic for ErrorState.xaml
    /// </summary>
    public partial class ErrorState : Window
    {
        public ErrorState()
        {
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InitializeComponent();
            // With the window as its own DataContext, the markup can bind to ErrorMessage and
            // ConfirmClose directly.
            DataContext = this;
            ConfirmClose = false;
        }

        public bool ConfirmClose { get; set; }

        /// <summary>
        /// ConfirmClose starts false, so a close attempt becomes Hide and the same instance can be
        /// shown again. Set it to true first when the window must really close.
        /// </summary>
        private void UserClosing(object sender, CancelEventArgs e)
        {
            // Cannot close by pressing X, so just cancel and hide
            if (!ConfirmClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        public string ErrorMessage { get; set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
