/*
 * WPF ICommand implementations that pass UI actions on to the app. Two call the global state
 * manager: one activates with a key, the other marks the current incident as successfully treated.
 * Two open a modal toast window bound to the main window's view model. CanExecute returns true for
 * every command, so bound controls stay enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZENLAVO.AR.Properties;
using ZENLAVO.Toast;

namespace ZENLAVO.AR
{
    public class ActivationFailedCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            App.StateMgr.ActivateWithKey();
        }

        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };
    }   
    
    public class OKRestoreCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Passes the state manager's own current incident back, so the success state applies
            // to whichever incident is active at click time.
            App.StateMgr.RequestState(smApplicationState.eAS_TreatedSuccess, App.StateMgr.CurrentIncident);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }

    public class ActivateErrorCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }

    public class TrialToastCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            TrialToast oneTry = new TrialToast();
            // Sharing the main window's DataContext lets the toast bind to the same view model,
            // and ShowDialog blocks until the toast closes.
            oneTry.DataContext = App.mainWindow.DataContext;
            oneTry.Owner = App.mainWindow;
            oneTry.ShowDialog();
        }
        public event EventHandler CanExecuteChanged = delegate { };
    }

    public class ExpiredToastCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            ExpiredToast oneTry = new ExpiredToast();
            oneTry.DataContext = App.mainWindow.DataContext;
            oneTry.Owner = App.mainWindow;
            oneTry.ShowDialog();
        }
        public event EventHandler CanExecuteChanged = delegate { };
    }
}
