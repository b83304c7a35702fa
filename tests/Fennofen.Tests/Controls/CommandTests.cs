/*
 * Checks the two MVVM commands. A typed MvvmCommand<T> can run only when the parameter fits T,
 * even when Execute is called directly. An AsyncMvvmCommand refuses a second start while its
 * earlier run is still awaiting.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Controls.Mvvm.Commands;
using Xunit;

namespace Fennofen.Tests.Controls
{
    public class CommandTests
    {
        [Theory]
        [InlineData("string", "abc", true)]
        [InlineData("string", null, true)]
        [InlineData("string", 5, false)]
        [InlineData("int", null, false)]
        public void A_typed_command_runs_only_for_parameters_of_its_type(string type, object parameter, bool runs)
        {
            var ran = false;
            // A null parameter fits the reference type string but cannot be an int. So the "int"
            // row expects CanExecute to be false and Execute to do nothing.
            ICommand command = type == "int"
                ? new MvvmCommand<int>(_ => ran = true)
                : new MvvmCommand<string>(_ => ran = true);

            Assert.Equal(runs, command.CanExecute(parameter));
            command.Execute(parameter);
            Assert.Equal(runs, ran);
        }

        [Fact]
        public async Task An_async_command_ignores_taps_while_it_runs()
        {
            var runs = 0;
            var release = new TaskCompletionSource<bool>();
            var command = new AsyncMvvmCommand(async () => { runs++; await release.Task; });

            var first = command.ExecuteAsync(null);
            // This tap lands while the first run waits on release, so it must not start the body.
            // That keeps runs at 1 until the later ExecuteAsync brings it to 2.
            command.Execute(null);
            Assert.False(command.CanExecute(null));

            release.SetResult(true);
            await first;
            await command.ExecuteAsync(null);

            Assert.Equal(2, runs);
        }
    }
}
