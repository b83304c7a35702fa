/*
 * A bindable wrapper control that shows a list of IProperty fields and passes its settings on to
 * the list for the current platform. ListView picks that list at run time: ListViewAndroid on
 * Android, ListViewIos on iOS, and ListViewUWP on any other platform. Header and Footer are copied
 * onto that list when they change. Selecting an item changes the IsSelected flag on the items
 * themselves, and setting a refresh command turns pull-to-refresh on. A CachingStrategy change
 * only reaches the iOS list.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Core.Models;
using ListView = Xamarin.Forms.ListView;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldsList
	{
        /// <summary>
        /// Two-way, so a change made inside the control flows back to a bound source.
        /// RefreshCommand's change handler also sets it.
        /// </summary>
        public static readonly BindableProperty EnabledPullToRefreshProperty = BindableProperty.Create("EnabledPullToRefresh", typeof(bool), typeof(FieldsList), false, BindingMode.TwoWay);

        /// <summary>
        /// Two-way, so the control can clear the refreshing state and the bound view model sees it.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(FieldsList), false, BindingMode.TwoWay);

        /// <summary>
        /// The default is an empty list, so the getter returns a non-null sequence until something
        /// sets it.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<IProperty>), typeof(FieldsList), new List<IProperty>(), BindingMode.TwoWay);

        /// <summary>
        /// Any non-null command turns pull-to-refresh on. Setting the command back to null leaves
        /// EnabledPullToRefresh as it was.
        /// </summary>
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(FieldsList), null, BindingMode.OneWay,propertyChanged: (bindable, value, newValue) =>
        {
            if (newValue != null)
            {
                ((FieldsList)bindable).EnabledPullToRefresh = true;
            }
        });

        /// <summary>
        /// This class only stores the command and never runs it.
        /// </summary>
        public static readonly BindableProperty ItemAppearingCommandProperty = BindableProperty.Create("ItemAppearingCommand", typeof(ICommand), typeof(FieldsList), null, BindingMode.OneWay);

        /// <summary>
        /// The selection is kept on the items as well as on the control. The item that was selected
        /// before is always cleared. The new item is marked selected only if it is not ReadOnly.
        /// For example, selecting A and then a read-only B leaves A.IsSelected false and
        /// B.IsSelected false, while SelectedItem still holds B.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(IProperty), typeof(FieldsList), null, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
                             {
                                 if (value != null)
                                 {
                                     ((IProperty) value).IsSelected = false;
                                 }
                                 if (newValue != null)
                                 {
                                     if (newValue is IProperty property)
                                     {
                                         // A read-only item can be the SelectedItem but is never
                                         // shown as selected.
                                         if (property.ReadOnly)
                                         {
                                             property.IsSelected = false;
                                         }
                                         else
                                         {
                                             property.IsSelected = true;
                                         }
                                     }
                                 }
                             });


        /// <summary>
        /// The view is handed to whichever platform list ListView returns, so only that list shows
        /// the header.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(View), typeof(FieldsList), null, BindingMode.OneWay,
                                                                                     propertyChanged:
                                                                                                      (bindable,
                                                                                                       value,
                                                                                                       newValue) =>
                                                                                                      {
                                                                                                          ((FieldsList)
                                                                                                              bindable)
                                                                                                          .ListView
                                                                                                          .Header = newValue;
                                                                                                      });
        /// <summary>
        /// This follows the same forwarding as Header, applied to the footer of the platform list.
        /// </summary>
        public static readonly BindableProperty FooterProperty = BindableProperty.Create("Footer", typeof(View), typeof(FieldsList), null, BindingMode.OneWay,
                                                                                         propertyChanged:
                                                                                                          (bindable,
                                                                                                           value,
                                                                                                           newValue) =>
                                                                                                          {
                                                                                                              ((FieldsList)
                                                                                                                  bindable)
                                                                                                              .ListView
                                                                                                              .Footer = newValue;
                                                                                                          });

        /// <summary>
        /// The handler does nothing off iOS. On iOS only RecycleElement is passed to the iOS list.
        /// Any other value is stored but never applied.
        /// </summary>
        public static readonly BindableProperty CachingStrategyProperty =
            BindableProperty.Create("CachingStrategy",
                                    typeof(ListViewCachingStrategy),
                                    typeof(FieldsList),
                                    null,
                                    BindingMode.OneWay,
                                    propertyChanged: (bindable,
                                                      value,
                                                      newValue) =>
                                                     {
                                                         if (Device.RuntimePlatform == "iOS")
                                                         {
                                                             var control             = (FieldsList) bindable;
                                                             var listviewIos         = control.ListViewIos;
                                                             // Writing the value that is already stored does not
                                                             // raise propertyChanged again, so this assignment
                                                             // does not call the handler a second time.
                                                             control.CachingStrategy = (ListViewCachingStrategy) newValue;
                                                             if (control.CachingStrategy ==
                                                                 ListViewCachingStrategy.RecycleElement)
                                                             {
                                                                 // This is the only place a caching strategy reaches
                                                                 // a list. The Android and UWP lists never receive
                                                                 // one from this control.
                                                                 listviewIos.SetCachingStrategy(control.CachingStrategy);
                                                             }
                                                         }
                                                     });

        /// <summary>
        /// The get and set go straight to the bindable property, so any binding also gets or sets
        /// the item sequence through it.
        /// </summary>
        public IEnumerable<IProperty> ItemsSource
		{
			get => (IEnumerable<IProperty>)GetValue(ItemsSourceProperty);
		    set => SetValue(ItemsSourceProperty,value);
		}

        /// <summary>
        /// Setting this runs the selection handler above, which updates IsSelected on the old and
        /// new items.
        /// </summary>
        public IProperty SelectedItem
        {
            get => (IProperty) GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool EnabledPullToRefresh
        {
            get => (bool) GetValue(EnabledPullToRefreshProperty);
            set => SetValue(EnabledPullToRefreshProperty, value);
        }
        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }
        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public ICommand ItemAppearingCommand
        {
            get => (ICommand) GetValue(ItemAppearingCommandProperty);
            set => SetValue(ItemAppearingCommandProperty, value);
        }

        public View Header
        {
            get => (View) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Footer
        {
            get => (View) GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        /// <summary>
        /// The value is read back after the iOS handler stores it, so on iOS the getter matches the
        /// last value assigned.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy
        {
            get => (ListViewCachingStrategy) GetValue(CachingStrategyProperty);
            set => SetValue(CachingStrategyProperty, value);
        }

        /// <summary>
        /// This is evaluated on every access. The platform string decides the list, and any
        /// platform other than Android or iOS falls through to ListViewUWP.
        /// </summary>
        public FennofenListView ListView =>
            Device.RuntimePlatform == "Android" ? ListViewAndroid :
            Device.RuntimePlatform == "iOS"     ? ListViewIos : ListViewUWP;


		public FieldsList ()
		{
			// Builds the control's content from its markup, including the platform lists that
			// ListView returns, which the Header and Footer handlers use.
			InitializeComponent ();
		}
	}


}
