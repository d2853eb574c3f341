/*
 * WPF command that resets StateManager to its initial state by calling SetInitialState with false,
 * without submitting any telemetry.
 */
using AR;
using System;
using System.Windows.Input;

namespace ZENLAVO.AR
{
    public class ReturnToDefaultState :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            StateManager.Instance.SetInitialState(false);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
