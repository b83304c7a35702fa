using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Layouts.AnimatedStackLayout;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage
{
    /// <summary>
    /// Creates a LoadingItem wich shows little boxed as shimmering placeholders.
    /// </summary>
    public class LoadingItemViewModel : ListItemViewModel, ILoadingLayout
    {
        /// <summary>
        /// Identifier of the current loading item.
        /// </summary>
        private readonly int _id;

        /// <summary>
        /// Defines the resource <see cref="Color"/> for the <see cref="HeaderTextColor"/>.
        /// </summary>
        private readonly Color _headerTextColor;

        /// <summary>
        /// Used to translate from the starting opacity to the ending opacity.
        /// </summary>
        public long StartingOffset { get; }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public float StartOpacity { get; set; }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public float EndOpacity { get; set; }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public long AnimationDuration { get; set; }

        /// <inheritdoc />
        public override string Title => "\uf076";

        /// <inheritdoc />
        public override string ListName => "\uf076";

        /// <inheritdoc />
        public override string HeaderTitle => string.Empty;

        /// <inheritdoc />
        public override int Id => _id;

        /// <inheritdoc />
        public override Color HeaderTextColor => _headerTextColor;

        /// <inheritdoc />
        public override string HeaderFontFamily => FontUtils.GetFontFromResources("VelbeRaRegular");

        /// <inheritdoc />
        public override int NumberOfProperties => 0;

        /// <inheritdoc />
        public override double HeightRequest => 58 + BottomMargin;

        /// <inheritdoc />
        public LoadingItemViewModel(IEventAggregator eventAggregator, INavigationService navigationService )
        {
            _id = new Random(999999).Next();
            // When no platform is detected, the app resource lookup is skipped and gray is used
            // instead.
            _headerTextColor = DeviceInfo.Platform != DevicePlatform.Unknown ? (Color)Application.Current.Resources["EmptyItemLabelColor"] : Color.Gray;

            // Three placeholder properties give the row its shimmering boxes.
            List<ItemPropertyViewModel> loadingDotProperties = Enumerable.Range(0, 3).Select(p => ItemPropertyViewModel.Placeholder(eventAggregator, navigationService)).ToList();

            // The list is replaced with one holding only the placeholders.
            Properties = new SafeAccessibleList<ItemPropertyViewModel>();
            Properties.AddRange(loadingDotProperties);
        }

        /// <summary>
        /// Create loading indicator items.
        /// </summary>
        /// <param name="eventAggregator">Event aggregator</param>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="numberOfItems">Number of items to create.</param>
        /// <param name="leftPadding">Left padding to look more like a list item.</param>
        public static IEnumerable<ListItemViewModel> Create(IEventAggregator eventAggregator, INavigationService navigationService, int numberOfItems = 4, int leftPadding = 0)
        {
            // At most four items are produced; larger counts still yield four, and zero or
            // negative counts yield an empty list.
            List<LoadingItemViewModel> loadingItems = new List<LoadingItemViewModel>();

            // Each later row starts and ends 0.2 dimmer than the one above, so the rows fade out
            // downwards: 0.9→0.7, 0.7→0.5, 0.5→0.3, 0.3→0.1.
            if (numberOfItems > 0)
            {
                // All rows share one-second animations, so only their opacities differ.
                loadingItems.Add(new LoadingItemViewModel(eventAggregator, navigationService) { StartOpacity = 0.9f, EndOpacity = 0.7f, AnimationDuration = 1000, LeftPadding = leftPadding});
            }
            if (numberOfItems > 1)
            {
                loadingItems.Add(new LoadingItemViewModel(eventAggregator, navigationService) { StartOpacity = 0.7f, EndOpacity = 0.5f, AnimationDuration = 1000, LeftPadding = leftPadding });
            }
            if (numberOfItems > 2)
            {
                loadingItems.Add(new LoadingItemViewModel(eventAggregator, navigationService) { StartOpacity = 0.5f, EndOpacity = 0.3f, AnimationDuration = 1000, LeftPadding = leftPadding });
            }
            if (numberOfItems > 3)
            {
                loadingItems.Add(new LoadingItemViewModel(eventAggregator, navigationService) { StartOpacity = 0.3f, EndOpacity = 0.1f, AnimationDuration = 1000, LeftPadding = leftPadding });
            }

            return loadingItems;
        }
    }
}
