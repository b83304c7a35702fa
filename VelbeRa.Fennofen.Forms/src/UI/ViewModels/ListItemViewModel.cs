/*
 * Wraps an Item as a list row: it pulls out the title (sf2), number (sf1), status (sf7) and
 * source-event (sf12) properties as ItemPropertyViewModels and builds the rest into Properties.
 * When list columns are given, Properties is filtered and ordered by those columns. Selection,
 * expansion, visibility, colours and margins are bindable state set through SetProperty. Setters
 * re-raise the derived XAML helpers, SelectionIcon and ExpansionIconString, when their inputs
 * change. ChildItems holds nested rows, and Equals matches rows by server id or external id.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Forms.UI.Pages;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Popups;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Forms;
using PopupNavigation = Rg.Plugins.Popup.Services.PopupNavigation;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class ListItemViewModel : BindableBase, IPickerValue, IForceTableModel
    {
        #region Properties

        public Item Item { get; set; }

        /// <summary>
        /// Both ids fall back to 0 when Item is null, and Equals treats a ValueId of 0 as no server
        /// id.
        /// </summary>
        public virtual int Id => Item?.Id ?? 0;

        public virtual int ValueId => Item?.ServerId ?? 0;

        public virtual string ListName => Item?.ListName;

        /// <summary>
        /// A missing number property concatenates as empty, so the header then starts with " · ";
        /// number "12" in list "Tasks" gives "12 · Tasks".
        /// </summary>
        public virtual string HeaderTitle => NrProperty?.DisplayValue + " · " + ListName;

        /// <summary>
        /// Optimal for picker header when the item represents a list
        /// </summary>
        public string HeaderTitleWithWorkspace => NrProperty?.DisplayValue + " · " + Item.WorkspaceName + " / " + ListName;

        /// <summary>
        /// The null-conditional short-circuits the whole chain, so Title is null when the item has
        /// no sf2 property.
        /// </summary>
        public virtual string Title => TitleProperty?.DisplayValue.FormatItemTitle(Item);

        public virtual string Value => Title;

        /// <summary>
        /// Display value of the sf12 property; it drives IsExternal and is the second key in
        /// Equals.
        /// </summary>
        public virtual string ExternalValueId => SourceEventProperty?.DisplayValue;

        public virtual int NumberOfProperties => Properties?.Count ?? 0;
        

        public ItemPropertyViewModel TitleProperty { get; set; }

        public ItemPropertyViewModel NrProperty { get; set; }

        public ItemPropertyViewModel StatusProperty { get; set; }

        public ItemPropertyViewModel SourceEventProperty { get; set; }
        
        public virtual Color HeaderTextColor => Color.Black;

        public bool IsSelectable { get; set; }

        public bool IsExternal { get; private set; }

        /// <summary>
        /// Built once in the public constructor, never containing the title property; the protected
        /// constructor leaves it null.
        /// </summary>
        public SafeAccessibleList<ItemPropertyViewModel> Properties { get; protected set; }

        /// <summary>
        /// A null Title leaves only the prefix, so rows without a title share the same automation
        /// id.
        /// </summary>
        public string AutomationId => "AutomationId_ListItemView_" + Title;

        public string LabelAutomationId => "AutomationId_PickerValue_" + Title + "_Label";

        public string ExpansionIconAutomationId => $"AutomationId_PickerValue_{Id}_ExpansionIcon";

        public string SelectionIconAutomationId => $"AutomationId_PickerValue_{Id}_SelectionIcon";

        public bool IsExpandable => Item.HasChildren;

        public int LeftPadding { get; set; }

        private Color _selectionIconColor;
        private Color _backgroundColor;
        private string _selectedIcon;
        private string _deselectedIcon;
        private bool _isSelected;
        private bool _isVisible;
        private bool _isExpanded;
        private double _bottomMargin;


        

        public Color SelectionIconColor
        {
            get => _selectionIconColor;
            set => SetProperty(ref _selectionIconColor, value);
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        public string SelectedIcon
        {
            get => _selectedIcon;
            set => SetProperty(ref _selectedIcon, value);
        }

        public string DeselectedIcon
        {
            get => _deselectedIcon;
            set => SetProperty(ref _deselectedIcon, value);
        }

        public bool IsSelected
        {
            // The setter raises SelectionIcon even when the value did not change.
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                RaisePropertyChanged(nameof(SelectionIcon));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        private int _propertyListHeight { get; set; }
        /// <summary>
        /// On UWP a stored positive height wins; otherwise the height is 70 per property, e.g. 3
        /// properties give 210. The setter does nothing on other platforms.
        /// </summary>
        public int PropertyListHeight
        {
            get
            {
                if (Device.RuntimePlatform == Device.UWP &&
                    _propertyListHeight > 0)
                {
                    return _propertyListHeight;
                }

                return Properties.Count * 70;
            }
            set
            {
                if (Device.RuntimePlatform == Device.UWP)
                {
                    _propertyListHeight = value;
                }
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                SetProperty(ref _isExpanded, value);
                RaisePropertyChanged(nameof(ExpansionIconString));
            }
        }

        public double BottomMargin
        {
            get => _bottomMargin;
            set => SetProperty(ref _bottomMargin, value);
        }

        private bool _hierarchyIsEnabled = true;
        public bool HierarchyIsEnabled
        {
            get => _hierarchyIsEnabled;
            set
            {
                SetProperty(ref _hierarchyIsEnabled, value);
            }
        }

        /// <summary>
        /// Starts as an empty collection; replacing it through the setter raises change
        /// notification for the new instance.
        /// </summary>
        private ObservableCollection<ListItemViewModel> _childItems = new ObservableCollection<ListItemViewModel>();
        public ObservableCollection<ListItemViewModel> ChildItems
        {
            get => _childItems;
            set => SetProperty(ref _childItems, value);
        }

        /// <summary>
        /// Gets the fontfamily for the headerText
        /// </summary>
        public virtual string HeaderFontFamily => FontUtils.GetFontFromResources("VelbeRaSemibold");

        #endregion

        #region Methods

        /// <summary>
        /// Case-insensitive, so "SF2" is also treated as the title and kept out of Properties.
        /// </summary>
        private static bool IsTitleProperty(string code)
        {
            return code.Equals("sf2", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Helper properties for XAML

        
        public string SelectionIcon => IsSelected ? SelectedIcon : DeselectedIcon;

        public string ExpansionIconString => IsExpanded ? VelberaFontGlyphs.ItemExpandedIcon : VelberaFontGlyphs.ItemCollapsedIcon;

        /// <summary>
        /// Fixed 50 plus the bottom margin, e.g. a margin of 8 requests 58.
        /// </summary>
        public virtual double HeightRequest => (50d + BottomMargin);

        #endregion

        /// <summary>
        /// For subclasses: Item and Properties stay null, which Id, ValueId, ListName and
        /// NumberOfProperties tolerate, and the virtual members let a subclass supply its own
        /// values.
        /// </summary>
        protected ListItemViewModel()
        {
        }

        public ListItemViewModel(Item item, List<ColumnDTO> columns, IEventAggregator eventAggregator, INavigationService navigationService)
        {
            Item = item;

            // Each lookup creates its own ItemPropertyViewModel, separate from the one built for
            // the same property in Properties.
            TitleProperty = GetProperty("sf2", eventAggregator, navigationService);
            NrProperty = GetProperty("sf1", eventAggregator, navigationService);
            StatusProperty = GetProperty("sf7", eventAggregator, navigationService);
            SourceEventProperty = GetProperty("sf12", eventAggregator, navigationService);

            // Reads the "ActionColor" application resource, so an Application with that resource
            // must exist when a row is constructed.
            SelectionIconColor = (Color)Xamarin.Forms.Application.Current.Resources["ActionColor"];

            // A deferred query; the filters below only add to it, and it is enumerated by Count
            // and ToList.
            var properties = Item.Properties.Where(p => !IsTitleProperty(p.PropertyId));

            // With columns, only properties whose PropertyId equals a column FieldCode
            // (case-sensitive) remain, handed to SortBy with the columns' FieldCode sequence as
            // order key; e.g. columns sf1, sf7 keep sf7 and sf1 but drop sf9.
            if (columns != null)
            {
                // Here we sort the properties
                properties = properties
                        .Where(f => IsValidProperty(f, columns))
                        .SortBy(columns.Select(c => c.FieldCode), p => p.PropertyId);
            }
            else
            {
                
                // IsExternal is set only in this branch, so rows built with columns keep it false;
                // sf12 is then dropped from the shown properties.
                IsExternal = !string.IsNullOrEmpty(ExternalValueId);
                properties = properties.Where(p => !p.PropertyId.EqualsIgnoreCase("sf12"));
            }

            if (Device.RuntimePlatform == Device.UWP)
            {
                // Count() runs the query once just to size the list on UWP.
                PropertyListHeight = properties.Count() * 70;
            }

            // ToList materialises the query, so each property view model is created once and not
            // on every enumeration.
            var props = properties.Select(
                p => ItemPropertyViewModel.Create(p, eventAggregator, navigationService)
            ).ToList();

            Properties = new SafeAccessibleList<ItemPropertyViewModel>();
            Properties.AddRange(props);
            
        }

        /// <summary>
        /// A null list yields null columns and so takes the no-columns branch, with IsExternal and
        /// sf12 removal.
        /// </summary>
        public ListItemViewModel(Item item, ListEntity list, IEventAggregator eventAggregator, INavigationService navigationService) :
            this(item, list?.Columns, eventAggregator, navigationService)
        {

        }

        private static bool IsValidProperty(ItemProperty itemProperty, List<ColumnDTO> columns)
        {
            return columns.Any(a => itemProperty.PropertyId == a.FieldCode);
        }

        /// <summary>
        /// Returns the first property whose id matches case-insensitively, or null when the item
        /// has none.
        /// </summary>
        private ItemPropertyViewModel GetProperty(string propertyCode, IEventAggregator eventAggregator, INavigationService navigationService)
        {
            return Item.Properties
                       .Where(p => p.PropertyId.EqualsIgnoreCase(propertyCode))
                       .Select(p => ItemPropertyViewModel.Create(p, eventAggregator, navigationService))
                       .FirstOrDefault();
        }
        public void UpdateIsSelected(bool value)
        {
            // SetProperty reports the caller's name here, not IsSelected, so IsSelected and
            // SelectionIcon are raised by hand, and only when the value actually changed.
            if (SetProperty(ref _isSelected, value))
            {
                RaisePropertyChanged(nameof(IsSelected));
                RaisePropertyChanged(nameof(SelectionIcon));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for each of the properties given
        /// </summary>
        /// <param name="properties">The list of properties to raise property changed for.</param>
        public void RaisePropertyChanged(params string[] properties)
        {
            // Each name is passed to the base single-name overload in the order given.
            foreach (var property in properties)
            {
                base.RaisePropertyChanged(property);
            }
        }

        public override bool Equals(object obj)
        {
            // A loading row never equals anything, not even itself, so it cannot be matched
            // against real rows.
            if(this is LoadingItemViewModel || obj is LoadingItemViewModel)
            {
                return false;
            }
            
            if (obj is ListItemViewModel vm)
            {
                // Rows match on server id or on external id; a row without a server id (0) only
                // matches itself or a row with the same external id.
                return ReferenceEquals(this, vm) || (ValueId != 0 && ValueId.Equals(vm.ValueId)) || ExternalValueId?.Equals(vm.ExternalValueId) == true;
            }

            // Objects that are not list rows fall back to the base implementation.
            return base.Equals(obj);
        }
    }
}
