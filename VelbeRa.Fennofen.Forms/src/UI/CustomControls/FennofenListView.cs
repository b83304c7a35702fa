using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class FennofenListView : ListView
    {
        /// <summary>
        /// Defaults to true, so recycled views clear focus unless a page opts out.
        /// </summary>
        public static readonly BindableProperty ShouldClearViewFocusOnRecycleProperty =
            BindableProperty.Create(nameof(ShouldClearViewFocusOnRecycle), typeof(bool), typeof(FennofenListView), true);

        public bool ShouldClearViewFocusOnRecycle
        {
            get { return (bool) GetValue(ShouldClearViewFocusOnRecycleProperty); }
            set { SetValue(ShouldClearViewFocusOnRecycleProperty, value); }
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FennofenListView), default(ICommand),
                propertyChanged: (bindable, value, newValue) => { (bindable as FennofenListView)?.AddTapGestureRecognizer(); });

        public ICommand TappedCommand
        {
            get { return (ICommand) GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        /// <summary>
        /// One recognizer is reused for the life of the list, so toggling the command adds or
        /// removes the same instance.
        /// </summary>
        TapGestureRecognizer _tapGestureRecognizer;

        public event Action ViewCellSizeChangedEvent;

        public FennofenListView()
            : base(ListViewCachingStrategy.RecycleElement)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Prevent new cells on Problem Report page (and possibly others) receive the focus because of accessibility
                AutomationProperties.SetIsInAccessibleTree(this, false);
            }
            // Safe to call before TappedCommand is set: with a null command the recognizer is only
            // removed, which has no effect if it was never added.
            AddTapGestureRecognizer();
        }

        public FennofenListView(ListViewCachingStrategy cachingStrategy)
            : base(cachingStrategy)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Prevent new cells on Problem Report page (and possibly others) receive the focus because of accessibility
                AutomationProperties.SetIsInAccessibleTree(this, false);
            }
            AddTapGestureRecognizer();
        }

        /// <summary>
        /// Add a Gesture Recognizer that responds when a cell is tapped. The gesture recognizer only work when the FennofenListView contains a TappedCommand. On change of the TappedCommand this method will be called again. 
        /// </summary>
        public void AddTapGestureRecognizer()
        {
            if (_tapGestureRecognizer == null)
            {
                _tapGestureRecognizer = new TapGestureRecognizer();
            }

            _tapGestureRecognizer.Command = TappedCommand;

            if (TappedCommand != null)
            {
                // Add does not check for an existing entry, so the recognizer is only added
                // when it is not already in the collection.
                if (!GestureRecognizers.Contains(_tapGestureRecognizer))
                {
                    GestureRecognizers.Add(_tapGestureRecognizer);
                }
                return;
            }

            GestureRecognizers.Remove(_tapGestureRecognizer);
        }

        /// <summary>
        /// Is used by native renderers where the ListView is recycled.
        /// The ProblemRepair app incurred problems where the recycled ListView took over the cell size of an already existing ListView. This caused a crash on iOS when the ImageCells having a new height constrain on top of an existing one. 
        /// ForceNativeTableUpdate is used by the native renderers to update the cell size when necessary, after a recycle.
        /// </summary>
        public void ForceNativeTableUpdate()
        {
            // Does nothing when no renderer has subscribed.
            ViewCellSizeChangedEvent?.Invoke();
        }

        /// <summary>
        /// Xamarin.Forms defines the CachingStrategy in a protected field, so this function bypasses the access level. Normally it would only be possible to set the CachingStrategy in the constructor
        /// </summary>
        /// <param name="cachingStrategy">Wanted caching strategy</param>
        public void SetCachingStrategy(ListViewCachingStrategy cachingStrategy)
        {
            // Reflection on the direct base type: this only works while FennofenListView derives
            // straight from ListView and the base exposes a settable CachingStrategy property,
            // otherwise it throws at runtime.
            this.GetType().BaseType.GetProperty("CachingStrategy").SetValue(this, cachingStrategy);
        }
    }
}
