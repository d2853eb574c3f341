/*
 * WPF command that submits telemetry carrying the affected-file count from settings, then casts
 * the main window to MainWindow and asks it to show the affected files.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AR.Telemetry;

namespace ZENLAVO.AR
{
    public class ShowAffectedFilesCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The count is converted to a string and sent under the NumFilesRepaired key as the
            // only entry.
            var telemData = new System.Collections.Generic.Dictionary<CmnTelem.Key, string>
            {
                { CmnTelem.Key.NumFilesRepaired, StateManager.Instance.Settings.AffectedFileCount.ToString() }
            };
            App.TelemSrc.Submit(TelemSubType.Usr_QrntComplete_Repair, telemData);

			((MainWindow)(Application.Current.MainWindow)).ShowAffectedFiles();
		}

		public event EventHandler CanExecuteChanged = delegate { };
    }
}
