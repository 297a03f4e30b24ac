/*
 * Adapts a delegate pair to WPF's ICommand: Execute forwards its parameter to the action, and
 * CanExecute calls the parameterless predicate, treating a missing predicate as always enabled.
 */
using System;
using System.Windows.Input;

public class RelayCommand2 : ICommand
{
    private readonly Action<object> _execute;
    private readonly Func<bool> _canExecute;

    public RelayCommand2(Action<object> execute, Func<bool> canExecute)
    {
        if (execute == null) return;
        this._execute = execute;
        this._canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return this._canExecute == null || this._canExecute();
    }

    public event EventHandler CanExecuteChanged
    {
        // Handlers join CommandManager.RequerySuggested only when a predicate exists, so WPF
        // re-checks CanExecute on its own input cues.
        add { if (this._canExecute != null) { CommandManager.RequerySuggested += value; } }
        remove { if (this._canExecute != null) { CommandManager.RequerySuggested -= value; } }
    }

    public void Execute(object parameter)
    {
        this._execute(parameter);
    }
}
