/*
 * Starts the demo. One DemoStateManager is the DataContext of both the control window and the main
 * window, so changes made through either raise PropertyChanged on the same object that both
 * windows bind to.
 */
namespace ZENLAVO.Test
{
    using System.Windows;
    using ZACSCommon;

    /// <summary>
    /// panel
    /// </summary>
    public class PanelDemo
    {
        private DemoStateManager sm;
        private MainWindow win;
        private PanelControlWindow control;

        public PanelDemo()
        {
            this.sm = new DemoStateManager();
            this.control = new PanelControlWindow();
            this.control.DataContext = this.sm;
            this.control.Activate();
            this.control.Show();

            this.win = new MainWindow();
            this.win.DataContext = this.sm;
            // The control window was created first, and this line makes the new window the
            // application's main window instead.
            Application.Current.MainWindow = this.win;
            this.win.Activate();
            this.win.Show();
        }

        /// <summary>
        /// The main window for this panel
        /// </summary>
        /// <returns>the main window</returns>
        public MainWindow MainWindow()
        {
            return this.win;
        }
    }
}
