using System.Windows.Input;

namespace VelbeRa.Fennofen.Forms
{
    public static class CommandRunExtensions
    {
        /// <summary>Executes the command when it can execute with the parameter; true when it ran.</summary>
        public static bool Run(this ICommand command, object parameter = null)
        {
            if (command == null || !command.CanExecute(parameter))
                return false;

            command.Execute(parameter);
            return true;
        }
    }
}
