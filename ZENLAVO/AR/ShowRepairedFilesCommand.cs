/*
 * WPF command that submits the repair-complete show-files telemetry event, then casts the main
 * window to MainWindow and shows the repaired files.
 */
using AR.Telemetry;
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.AR
{
    public class ShowRepairedFilesCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
			App.TelemSrc.Submit(TelemSubType.Usr_RepairComplete_ShowFiles);
            ((MainWindow)(Application.Current.MainWindow)).ShowRepairedFiles();
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
