/*
 * WPF command that asks the main window to show the quarantined files; the cast requires
 * Application.Current.MainWindow to be a MainWindow, or it throws.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.AR
{
    public class ShowQuarantinedFilesCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ((MainWindow)(Application.Current.MainWindow)).ShowQuarantinedFiles();
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
