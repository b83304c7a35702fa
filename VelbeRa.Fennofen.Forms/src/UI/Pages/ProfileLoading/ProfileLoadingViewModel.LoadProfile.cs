using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Reactive;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ProfileLoading
{
    public partial class ProfileLoadingViewModel
    {
        /// <summary>
        /// Activates the profile (the loader signs it in and makes it the current one), starts the
        /// synchronisation and then opens the profile's first page; failures go to OnError.
        /// </summary>
        private void LoadProfile(Profile profile)
        {
            _profileLoader.LoadProfile(profile)
                          .SelectMany(InitializeServices)
                          .SubscribeOn(_scheduler.TaskPool)
                          .ObserveOn(_scheduler.Dispatcher)
                          .Subscribe(OnProfileActivated, OnError)
                          .DisposeWith(Disposables);
        }
    }
}
