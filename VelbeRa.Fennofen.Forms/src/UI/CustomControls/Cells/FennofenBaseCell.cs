/*
 * Coalesces cell refresh requests: RefreshCell feeds a subject that is throttled to 500 ms and
 * observed on the Xamarin dispatcher. The resulting callback either has a parent FennofenListView
 * update its native table on iOS, or resizes the cell itself. The parent list view is found by
 * walking up the element tree.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Navigation;
using VelbeRa.Controls.Abstraction;
using Xam.Reactive.Concurrency;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells
{
    public class FennofenBaseCell : ViewCell, IFennofenCell
    {
        public static readonly BindableProperty AllowHighlightProperty =
            BindableProperty.Create(nameof(AllowHighlight),
            typeof(bool),
            typeof(FennofenBaseCell),
            true, 
            BindingMode.OneWay);

        private readonly Subject<Unit> _refreshSubject;

        // ctor (force parameterless constructor).
        public FennofenBaseCell()
        {
            if (DeviceInfo.Platform == DevicePlatform.Unknown)
                return;

            _refreshSubject = new Subject<Unit>();

            // Throttle emits only after 500 ms with no new request, so calls at 0, 100 and 300 ms
            // give one refresh at about 800 ms. ObserveOn then runs that refresh on the UI thread.
            _refreshSubject
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(XamarinDispatcherScheduler.Current)
                .Subscribe(_ => OnNext(), OnError);
        }

        private void OnNext()
        {
            // On iOS with a FennofenListView ancestor, the table update takes the place of
            // ForceUpdateSize; in every other case the cell resizes itself.
            if (GetParentListView(this) is FennofenListView parent && Device.RuntimePlatform == "iOS")
            {
                parent.ForceNativeTableUpdate();
                return;
            }

            ForceUpdateSize();
        }

        private void OnError(Exception ex)
        {
        }

        public bool AllowHighlight
        {
            get => (bool)GetValue(AllowHighlightProperty);
            set => SetValue(AllowHighlightProperty, value);
        }

        public void RefreshCell()
        {
           _refreshSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Recurses through Parent until it reaches a ListView, or returns null when the chain
        /// ends.
        /// </summary>
        public static ListView GetParentListView(Element parent)
        {
            if (parent is ListView listView)
                return listView;

            if (parent == null)
                return null;

            return GetParentListView(parent.Parent);
        }
    }
}
