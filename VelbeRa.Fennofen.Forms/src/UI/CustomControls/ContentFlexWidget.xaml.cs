/*
 * Pages a full item list into a bound display list, twelve items at a time. Setting ItemsSource
 * resets the page count and shows the first page. While items remain hidden, a LoadMoreTile whose
 * caption gives the remaining count is appended. Taps go through a wrapped command: tapping the
 * tile grows the displayed list by one page, and any other item is passed to the command the
 * caller bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LocalizationResources;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentFlexWidget
    {
        /// <summary>
        /// Page size, and also the cap on the number the tile's caption announces for the next
        /// load.
        /// </summary>
        private readonly int                            ITEMS_PER_LOAD    = 12;
        /// <summary>
        /// Number of pages currently shown. It is incremented before use, so it is 0 before
        /// anything loads and 1 after the first LoadMore.
        /// </summary>
        private          int                            _pagingOffset     = 0;
        // List of items that are subject to display
        public static readonly   BindableProperty       DisplayedItemsSourceProperty =
            BindableProperty.Create(nameof(DisplayedItemsSource),
                                    typeof(IEnumerable<GridItem>),
                                    typeof(ContentFlexWidget));

        // List of _ALL_ items
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
                                              typeof(IEnumerable<GridItem>),
                                              typeof(ContentFlexWidget),
                                              propertyChanged: (bindable, oldValue, newValue) =>
                                              {
                                                  ((bindable as ContentFlexWidget)._pagingOffset) = 0;
                                                  (bindable as ContentFlexWidget).LoadMore();
                                              });

        /// <summary>
        /// Bindable color for the load-more caption, transparent until set.
        /// </summary>
        public static readonly BindableProperty LoadMoreTextColorProperty =
            BindableProperty.Create(propertyName: nameof(LoadMoreTextColor),
                                    returnType: typeof(Color),
                                    declaringType: typeof(ContentFlexWidget),
                                    defaultValue: Color.Transparent);
        public                 Color            LoadMoreTextColor
        {
            set
            {
                SetValue(LoadMoreTextColorProperty,       value);
            }
            get
            {
                return (Color)GetValue(LoadMoreTextColorProperty); 
            }
        }

        /// <summary>
        /// Rebuilds the displayed list from the start of ItemsSource on each call rather than
        /// appending, taking (pages + 1) × 12 items. A null source leaves DisplayedItemsSource
        /// unchanged and does not advance the page count.
        /// </summary>
        private void LoadMore()
        {
            if (ItemsSource == null)
                return;

            // Is that a load more request ?
            var collection = ItemsSource.Take(++_pagingOffset * ITEMS_PER_LOAD).ToList();

            // Update displayed collection
            UpdateLoadMoreFunctionality(collection);
        }

        /// <summary>
        /// Update widget display and local values for makes computing next call easier.
        /// </summary>
        /// <param name="collection"></param>
        private void UpdateLoadMoreFunctionality(List<GridItem> collection)
        {
            // An empty source clears DisplayedItemsSource and returns here.
            if(collection.IsNullOrEmpty())
            {
                DisplayedItemsSource = collection;
                return;
            }
                
            // Check if user must use load more
            if (collection.Count < ItemsSource.Count())
            {
                // With 30 items, the first page shows 12 and itemsLeft is 18, so the caption gets
                // 12 and 18. The next tap shows 24, with itemsLeft 6 and a caption of 6 and 6. The
                // third shows all 30, and no tile is added.
                var               itemsLeft  = ItemsSource.Count() - collection.Count;
                
                // Add the load more item
                collection.Add(new LoadMoreTile
                {
                    Title = string.Format(AppResources.LoadCount, Math.Min(itemsLeft, ITEMS_PER_LOAD), itemsLeft) 
                });
            }

            // A new list is assigned on each call, so bindings see a fresh reference even when the
            // contents only grew.
            DisplayedItemsSource = collection;
        }

        public ContentFlexWidget()
        {
            InitializeComponent();
        }
        
        public IEnumerable<GridItem> DisplayedItemsSource 
        {
            get { return (IEnumerable<GridItem>) GetValue(DisplayedItemsSourceProperty); }
            set { SetValue(DisplayedItemsSourceProperty, value); }
        }

        public IEnumerable<GridItem> ItemsSource 
        {
            get { return (IEnumerable<GridItem>) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Any assigned command is replaced during coercion by a SingleClickCommand that routes
        /// through HandleItemTapped, so reading ItemTappedCommand returns that wrapper, not the
        /// assigned command.
        /// </summary>
        public static readonly BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create(nameof(ItemTappedCommand),
                                    typeof(ICommand),
                                    typeof(ContentFlexWidget),
                                    propertyChanging: null,
                                    propertyChanged: null,
                                    coerceValue: (bindable, value) =>
                                    {
                                        var commandValue = (value as ICommand);
                                        var widget = (bindable as ContentFlexWidget);
                                        return new SingleClickCommand(
                                            itemTapped => widget.HandleItemTapped(itemTapped, commandValue));
                                    });

        public ICommand ItemTappedCommand
        {
            set { SetValue(ItemTappedCommandProperty,       value); }
            get { return (ICommand) GetValue(ItemTappedCommandProperty); }
        }

        /// <summary>
        /// Receives the tapped item from the wrapper and the command captured when it was assigned.
        /// </summary>
        private void HandleItemTapped(object itemTapped, ICommand value)
        {
            // The load-more tile never reaches the caller's command; tapping it only loads the
            // next page.
            if (itemTapped is LoadMoreTile)
            {
                LoadMore();
                SingleClickCommand.ResetLastClick();
            }
            else
            {
                value.Execute(itemTapped);
            }
        }
    }
}
