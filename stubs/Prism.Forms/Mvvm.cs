// Stands in for Prism's MVVM helpers (Prism.Mvvm): BindableBase, and the view-model locator that
// binds a page to its registered view model or the one its naming convention names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged when it differs; true when it did.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> ViewModelTypes = new Dictionary<string, Type>();
        private static Func<object, Type, object> _viewModelFactory = (view, type) => Activator.CreateInstance(type);
        private static Func<Type, Type> _viewTypeToViewModelType = DefaultViewTypeToViewModelType;

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory) => _viewModelFactory = factory;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver) => _viewTypeToViewModelType = resolver;

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (ViewModelTypes) ViewModelTypes[viewTypeName] = viewModelType;
        }

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        /// <summary>Creates the view model for <paramref name="view"/> (registered type first,
        /// then convention) and hands it to <paramref name="setDataContextCallback"/>.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            Type viewModelType;
            lock (ViewModelTypes) ViewModelTypes.TryGetValue(view.GetType().ToString(), out viewModelType);
            viewModelType = viewModelType ?? _viewTypeToViewModelType(view.GetType());
            if (viewModelType == null) return;
            setDataContextCallback(view, _viewModelFactory(view, viewModelType));
        }

        /// <summary>X.Views.MainPage → X.ViewModels.MainPageViewModel; X.Views.MainView → X.ViewModels.MainViewModel.</summary>
        private static Type DefaultViewTypeToViewModelType(Type viewType)
        {
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            return Type.GetType($"{viewName}{suffix}, {viewType.Assembly.FullName}");
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, vm) => ((BindableObject)view).BindingContext = vm);
        }
    }
}
