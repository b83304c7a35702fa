/*
 * Adds shorter ErrorCommand constructors that all chain to the four-argument one: parameterless
 * actions are wrapped to ignore the command parameter, and a missing canExecute becomes one that
 * always returns true.
 */
using System;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    public partial class ErrorCommand
    {
        public ErrorCommand(Action<object> command, Action<Exception> catchAction = null, Action finallyAction = null)
            : this(command, _ => true, catchAction, finallyAction)
        {
        }

        public ErrorCommand(Action command)
            : this(_ => command(), _ => true, null, null)
        {
        }

        public ErrorCommand(Action<object> command, Func<object, bool> canExecute)
            : this(command, canExecute, null, null)
        {
        }

        public ErrorCommand(Action command, Func<bool> canExecute)
            : this(_ => command(), _ => canExecute(), null, null)
        {
        }
    }
}
