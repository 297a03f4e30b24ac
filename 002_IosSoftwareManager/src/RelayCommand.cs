using System;
using System.Windows.Input;

public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public RelayCommand(Action execute, Func<bool> canExecute)
    {
        this._execute = execute;
        this._canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return this._canExecute == null || this._canExecute();
    }

    public event EventHandler CanExecuteChanged
    {
        add { if (this._canExecute != null) { CommandManager.RequerySuggested += value; } }
        remove { if (this._canExecute != null) { CommandManager.RequerySuggested -= value; } }
    }

    public void Execute(object parameter)
    {
        this._execute();
    }
}
