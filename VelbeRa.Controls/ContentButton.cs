using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>A tappable container: a tap raises Tapped and runs Command with CommandParameter.</summary>
    public class ContentButton : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentButton));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ContentButton));

        public event EventHandler Tapped;

        public ContentButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnTapped();
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>What a tap does: nothing while disabled, else Tapped then the command (when it can execute).</summary>
        public void OnTapped()
        {
            if (!IsEnabled)
                return;

            Tapped?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }
}
