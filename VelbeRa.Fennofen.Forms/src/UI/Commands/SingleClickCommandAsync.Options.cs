using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Forms.UI.Commands
{
    public partial class SingleClickCommandAsync
    {
        private bool _isRunning;

        /// <summary>Every tap runs the command; the shared three-second guard does not apply.</summary>
        protected bool EnableDoubleTap { get; set; }

        /// <summary>Taps are ignored while a previous run of this command has not finished.</summary>
        protected bool IsRunningSafe { get; set; }

        /// <summary>False lets the UI finish the tap (ripple, highlight) before the command starts.</summary>
        protected bool Immediate { get; set; } = true;

        private async Task ExecuteGuardedAsync(object parameter)
        {
            if (IsRunningSafe && _isRunning)
                return;

            _isRunning = true;
            try
            {
                if (!Immediate)
                    await Task.Yield();

                await base.ExecuteAsync(parameter);
            }
            finally
            {
                _isRunning = false;
            }
        }
    }
}
