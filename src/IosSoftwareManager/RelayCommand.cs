using System;

/// <summary>
/// RelayCommand2 for an action without a parameter; re-queried through CommandManager the same way.
/// </summary>
public class RelayCommand : RelayCommand2
{
    public RelayCommand(Action execute, Func<bool> canExecute)
        : base(parameter => execute(), canExecute)
    {
    }
}
