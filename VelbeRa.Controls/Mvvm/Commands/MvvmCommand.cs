/*
 * Wraps actions as ICommand objects on top of Command. MvvmCommand hands a parameterless or
 * untyped action straight to the base. MvvmCommand<T> casts the parameter to T and reports that it
 * cannot execute unless IsValidParameter<T> accepts the parameter.
 */
using System;
using System.Windows.Input;

namespace VelbeRa.Controls.Mvvm.Commands
{
    /// <summary>Synchronous ICommand running an action.</summary>
    public class MvvmCommand : Command
    {
        public MvvmCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }

        public MvvmCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }

        public static ICommand FromAction(Action execute) => new MvvmCommand(execute);

        public static ICommand FromAction(Action<object> execute) => new MvvmCommand(execute);
    }

    /// <summary>Synchronous ICommand running an action on a parameter of type T; other parameters cannot execute.</summary>
    public class MvvmCommand<T> : Command
    {
        public MvvmCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(o => execute((T)o), o => o.IsValidParameter<T>() && (canExecute == null || canExecute((T)o)))
        {
            // By this point the base already holds a lambda that closes over execute. Without this
            // check, a null action would only surface when the command runs.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
    }
}
