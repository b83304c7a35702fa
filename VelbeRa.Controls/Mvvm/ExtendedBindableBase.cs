using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace VelbeRa.Controls.Mvvm
{
    /// <summary>
    /// INotifyPropertyChanged base of the view models: SetProperty/RaisePropertyChanged, a variant
    /// that notifies on the UI thread, and the appearing/disappearing/destroy hooks the pages and
    /// parent view models call.
    /// </summary>
    public class ExtendedBindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores value and raises PropertyChanged when it differs; true when it changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>As SetProperty, then runs onChanged.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return false;

            onChanged?.Invoke();
            return true;
        }

        /// <summary>As SetProperty, but PropertyChanged is raised on the UI thread.</summary>
        protected bool SetPropertyOnUiThread<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RunOnUiThread(() => RaisePropertyChanged(propertyName));
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises PropertyChanged for each name; with no names, once for all properties.</summary>
        protected void RaiseAllPropertyChanged(params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
            {
                RaisePropertyChanged(string.Empty);
                return;
            }

            foreach (var propertyName in propertyNames)
                RaisePropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>Called when the page showing this view model appears.</summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>Called when the page showing this view model disappears.</summary>
        public virtual void OnDisappearing()
        {
        }

        /// <summary>Called once the view model is no longer used; release subscriptions here.</summary>
        public virtual void Destroy()
        {
        }

        /// <summary>Runs action now when on the UI thread (or when there is no UI, as in tests), else queues it there.</summary>
        protected static void RunOnUiThread(Action action)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                invokeRequired = false;
            }

            if (invokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }
}
