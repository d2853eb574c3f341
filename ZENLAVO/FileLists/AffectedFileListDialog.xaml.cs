/*
 * Code-behind for a dialog offering repair or restoration of affected files. Each button handler
 * records its choice in ChosenAction and closes the window, so the choice can be read once the
 * dialog has closed.
 */
using System;
using System.Windows;
using AR;
using AR.Telemetry;
using ZACSCommon;

namespace ZENLAVO.FileLists
{
    /// <summary>
    /// Interaction logic for AffectedFileListDialog.xaml
    /// </summary>
    public partial class AffectedFileListDialog 
    {
        /// <summary>
        /// NO_ACTION is set in the constructor and remains if the window closes without either
        /// button being clicked.
        /// </summary>
        public enum Action { NO_ACTION,REPAIR,RESTORE};
        public Action ChosenAction { get; set; }

        public AffectedFileListDialog()
        {
            ChosenAction = Action.NO_ACTION;
            // Mirrors the layout when the current UI culture reads right to left.
            FlowDirection = (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);
            InitializeComponent();
        }

        void Start_Recovery_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Start Repairs Click");
            ChosenAction = Action.REPAIR;
            Close();
        }

        void Start_Restoration_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Start Restoration Click");
            ChosenAction = Action.RESTORE;
            Close();
        }
    }
}
