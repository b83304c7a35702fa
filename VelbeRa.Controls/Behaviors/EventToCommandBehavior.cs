/*
 * Bridges a view event to an ICommand. On attach it looks up the event by name with reflection,
 * builds a delegate of that event's exact handler type pointing at OnEvent, and subscribes it. On
 * detach it unsubscribes that same delegate. The behavior copies the host's BindingContext and
 * follows its changes, so Command and the other bindable properties bind against the host's view
 * model. EventName must already be set when the behavior is attached.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls.Behaviors
{
    /// <summary>
    /// Runs Command when the host view raises the event named EventName. The parameter is
    /// CommandParameter, else the event arguments through Converter, else the arguments
    /// themselves. Bindings resolve against the host's BindingContext.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private View _host;
        private EventInfo _eventInfo;
        /// <summary>
        /// Kept so the exact delegate instance added in OnAttachedTo can be removed in
        /// OnDetachingFrom.
        /// </summary>
        private Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter Converter { get => (IValueConverter)GetValue(ConverterProperty); set => SetValue(ConverterProperty, value); }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _host = bindable;
            // A behavior does not take the host's binding context on its own, so it is copied here
            // and kept current by OnHostBindingContextChanged.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnHostBindingContextChanged;

            // An unset or misspelled EventName throws here, at attach time.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName ?? string.Empty)
                         ?? throw new ArgumentException($"{bindable.GetType().Name} has no event '{EventName}'.");
            // OnEvent takes (object, object), so CreateDelegate can bind it to any handler type
            // with reference-type arguments, such as EventHandler<ItemTappedEventArgs>, through
            // parameter contravariance.
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnHostBindingContextChanged;
            _host = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnHostBindingContextChanged(object sender, EventArgs e) => BindingContext = _host?.BindingContext;

        private void OnEvent(object sender, object eventArgs)
        {
            // With no command bound, the event is ignored.
            if (Command == null)
                return;

            // A set CommandParameter wins. Otherwise the event arguments go through Converter, or
            // pass as they are. For example, an EventArgsConverter turns ItemTappedEventArgs into
            // the tapped item.
            var parameter = CommandParameter
                            ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);
            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
