// Stands in for Prism.Forms' behaviours (Prism.Behaviors): BehaviorBase, EventToCommandBehavior,
// and the page behaviours Prism attaches to the pages it creates (appearing/disappearing to
// IPageLifecycleAware, device back on a navigation page).
using System;
using System.Reflection;
using System.Windows.Input;
using Prism.AppModel;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    /// <summary>A behaviour that shares its host's binding context, so its own bindings work.</summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            if (bindable.BindingContext != null) BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnHostBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnHostBindingContextChanged;
            AssociatedObject = null;
        }

        private void OnHostBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject.BindingContext;
    }

    /// <summary>Runs <see cref="Command"/> when the host raises the event named <see cref="EventName"/>.</summary>
    public class EventToCommandBehavior : BehaviorBase<BindableObject>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty =
            BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        /// <summary>A property path ("Item", "A.B") read from the event args as the command parameter.</summary>
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            AddEventHandler(EventName);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            RemoveEventHandler();
            base.OnDetachingFrom(bindable);
        }

        private void AddEventHandler(string eventName)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            _eventInfo = AssociatedObject.GetType().GetRuntimeEvent(eventName)
                         ?? throw new ArgumentException($"EventToCommandBehavior: Can't find any event named '{eventName}' on attached type");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(AssociatedObject, _handler);
        }

        private void RemoveEventHandler()
        {
            if (_handler != null) _eventInfo.RemoveEventHandler(AssociatedObject, _handler);
            _handler = null;
            _eventInfo = null;
        }

        /// <summary>
        /// Prism's behaviour can also pass the event args through an EventArgsConverter before
        /// using them as the parameter. This stub has no converter, so the parameter comes only
        /// from CommandParameter or from EventArgsParameterPath.
        /// </summary>
        protected virtual void OnEventRaised(object sender, EventArgs eventArgs)
        {
            if (Command == null) return;
            var parameter = CommandParameter;
            if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
            {
                object value = eventArgs;
                foreach (var part in EventArgsParameterPath.Split('.'))
                {
                    var property = value.GetType().GetRuntimeProperty(part)
                                   ?? throw new MissingMemberException($"Unable to find {EventArgsParameterPath}");
                    value = property.GetValue(value);
                    if (value == null) break;
                }
                parameter = value;
            }
            if (Command.CanExecute(parameter)) Command.Execute(parameter);
        }
    }

    /// <summary>Hands the page's Appearing/Disappearing to IPageLifecycleAware on page and view model.</summary>
    public class PageLifeCycleAwareBehavior : BehaviorBase<Page>
    {
        protected override void OnAttachedTo(Page page)
        {
            base.OnAttachedTo(page);
            page.Appearing += OnAppearing;
            page.Disappearing += OnDisappearing;
        }

        protected override void OnDetachingFrom(Page page)
        {
            page.Appearing -= OnAppearing;
            page.Disappearing -= OnDisappearing;
            base.OnDetachingFrom(page);
        }

        private void OnAppearing(object sender, EventArgs e) =>
            PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(AssociatedObject, aware => aware.OnAppearing());

        private void OnDisappearing(object sender, EventArgs e) =>
            PageUtilities.InvokeViewAndViewModelAction<IPageLifecycleAware>(AssociatedObject, aware => aware.OnDisappearing());
    }

    /// <summary>On a navigation page: the pages pushed and popped appear and disappear as on a
    /// device, and a pop the device made itself (back button) gets Prism's go-back lifecycle.</summary>
    public class NavigationPageSystemGoBackBehavior : BehaviorBase<NavigationPage>
    {
        private bool _visible;

        protected override void OnAttachedTo(NavigationPage page)
        {
            base.OnAttachedTo(page);
            page.Appearing += OnAppearing;
            page.Disappearing += OnDisappearing;
            page.Pushed += OnPushed;
            page.Popped += OnPopped;
            page.PoppedToRoot += OnPoppedToRoot;
        }

        protected override void OnDetachingFrom(NavigationPage page)
        {
            page.Appearing -= OnAppearing;
            page.Disappearing -= OnDisappearing;
            page.Pushed -= OnPushed;
            page.Popped -= OnPopped;
            page.PoppedToRoot -= OnPoppedToRoot;
            base.OnDetachingFrom(page);
        }

        private void OnAppearing(object sender, EventArgs e) => _visible = true;

        private void OnDisappearing(object sender, EventArgs e) => _visible = false;

        /// <summary>
        /// Prism's behaviour handles only pops. Here, while the navigation page is shown, the
        /// pushed page gets Appearing and the page beneath it gets Disappearing, as a device's
        /// renderer would raise them.
        /// </summary>
        private void OnPushed(object sender, NavigationEventArgs e)
        {
            if (!_visible) return;
            var stack = AssociatedObject.Navigation.NavigationStack;
            if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            if (_visible)
            {
                e.Page.SendDisappearing();
                AssociatedObject.CurrentPage?.SendAppearing();
            }
            // Prism checks whether the device itself started the pop, using its navigation source.
            // This stub treats every pop that happens while PageNavigationService is not
            // navigating as the device's.
            if (PageNavigationService.IsNavigating) return;
            var parameters = new NavigationParameters { Mode = NavigationMode.Back };
            PageUtilities.OnNavigatedFrom(e.Page, parameters);
            PageUtilities.OnNavigatedTo(AssociatedObject.CurrentPage, parameters);
            PageUtilities.DestroyPage(e.Page);
        }

        private void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            if (!_visible) return;
            if (e is PoppedToRootEventArgs args)
                foreach (var page in args.PoppedPages) page.SendDisappearing();
            AssociatedObject.CurrentPage?.SendAppearing();
        }
    }
}

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }
}
