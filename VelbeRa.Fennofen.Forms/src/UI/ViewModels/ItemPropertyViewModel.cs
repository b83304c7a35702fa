/*
 * Wraps one IProperty as a bindable card row that exposes its label, display value, location pin
 * data, colours, fonts and automation ids. Create(ItemProperty, …) first turns the raw item
 * property into a field through ItemFieldFactory, then hands it to Create(IProperty), which does
 * all the styling. That method chooses tag handling for "sf22" or background and margin handling
 * for ICON fields. Placeholder builds a row from a synthetic ItemProperty and then overrides its
 * colour and fonts. The pass-through getters read Property on every access, and only the Create
 * methods set Property.
 */
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.Popups;
using VelbeRa.Fennofen.Forms.UI.Pages;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class ItemPropertyViewModel : BaseViewModel
    {
        #region Properties

        [JsonIgnore]
        public IProperty Property { get; private set; }

        [JsonIgnore]
        private LocationProperty LocationProperty => Property as LocationProperty;

        public string PropertyId => Property.PropertyId;

        public string Label => Property.Label;

        public string DisplayValue => Property.DisplayValue;

        public string DisplayLocationValue => Property.DisplayLocationValue;

        public bool IsHasValue => Property.IsHasValue;
        public bool HasDisplayValue => Property.HasDisplayValue;

        public Color TextColor { get; private set; }

        /// <summary>
        ///  Gets the fontfamily for the label
        /// </summary>
        public string LabelFontFamily { get; private set; }
        public string AutomationIdLabel { get; private set; }
        public string AutomationIdValue { get; private set; }

        /// <summary>
        /// Gets the fontfamily for the value
        /// </summary>
        public string ValueFontFamily { get; private set; }

        public LocationValue Location => Property.Location;

        /// <summary>
        /// A missing coordinate becomes 0 through default, but Location itself is dereferenced and
        /// must be present.
        /// </summary>
        public double Latitude => Property.Location.Latitude ?? default;

        public double Longitude => Property.Location.Longitude ?? default;

        public string MarkerCode
        {
            get
            {
                if (!string.IsNullOrEmpty(LocationProperty.LocationValueModel.MarkerCode))
                {
                    return LocationProperty.LocationValueModel.MarkerCode;
                }

                return string.Empty;
            }
        }

        public string PinColor
        {
            get
            {
                // A stored colour such as "00FF00" becomes "#00FF00"; a null or empty colour falls
                // back to "#FF0000".
                if (!string.IsNullOrEmpty(LocationProperty.LocationValueModel.Color))
                {
                    return '#' + LocationProperty.LocationValueModel.Color;
                }

                return "#FF0000";
            }
        }

        /// <summary>
        /// Gets a flag determining if the background and margins should be set for this itemcontrol
        /// </summary>
        public bool IsShowBackground { get; private set; }
        public bool IsTagProperty { get; set; }

        public List<Tag> Tags { get; set; }

        /// <summary>
        /// Stays zero unless Create meets an ICON field with its background shown on iOS or
        /// Android.
        /// </summary>
        public Thickness ControlMargin { get; private set; } = new Thickness(0);

        #endregion

        #region Static Methods

        public static ItemPropertyViewModel Create(ItemProperty itemProperty, IEventAggregator eventAggregator, INavigationService navigationService)
        {
            // The factory picks the concrete IProperty for this item property and gives it the
            // navigation service and event aggregator.
            var itemField = ItemFieldFactory.GetItemField(itemProperty,
                                                                  navigationService,
                                                                  eventAggregator);

            return Create(itemField);
        }

        public static ItemPropertyViewModel Create(IProperty property)
        {
            // Mutates the passed DateProperty itself, so every date shown through a row uses
            // day/month/year.
            if (property is DateProperty dateProperty)
            {
                dateProperty.DateFormat = "dd/MM/yyyy";
            }

            // On an Unknown platform fixed colours replace the "Foreground" resource lookup;
            // default ids join label and value, so label "Status" with value "Open" gives
            // AutomationId_Cardview_Label_Status_Open.
            var itemPropertyViewModel = new ItemPropertyViewModel
            {
                Property = property,
                ControlMargin = new Thickness(0),
                TextColor = DeviceInfo.Platform == DevicePlatform.Unknown
                    ? Color.LightGray
                    : (Color)Xamarin.Forms.Application.Current.Resources["Foreground"],
                LabelFontFamily = FontUtils.GetFontFromResources("VelbeRaSemibold"),
                ValueFontFamily = FontUtils.GetFontFromResources("VelbeRaRegular"),
                AutomationIdLabel = $"AutomationId_Cardview_Label_{property.Label}_{property.Value}",
                AutomationIdValue = $"AutomationId_Cardview_Value_{property.Label}_{property.Value}",
            };

            // Lower-casing makes "SF22" match too; Tags falls back to an empty list when the
            // property is not a TagsProperty or has no tags.
            if (property?.PropertyId?.ToLowerInvariant() == "sf22")
            {
                itemPropertyViewModel.Tags = (property as TagsProperty)?.Tags ?? new List<Tag>();
                itemPropertyViewModel.IsTagProperty = true;
            }
            else if (property.DtoType == ItemFieldTypeDTO.ICON)
            {
                var showBackground = false;

                // Only a boolean true value shows the background; any other value, including null,
                // counts as false.
                if (property.Value is bool b)
                {
                    showBackground = b;
                }

                itemPropertyViewModel.IsShowBackground = showBackground;

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // iOS indents a backgrounded icon 6 to the left, Android also lifts it 6;
                    // other platforms keep a zero margin.
                    itemPropertyViewModel.ControlMargin = showBackground ? new Thickness(6, 0, 0, 0) : new Thickness(0);
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    itemPropertyViewModel.ControlMargin = showBackground ? new Thickness(6, -6, 0, 0) : new Thickness(0);
                }

                // ICON rows replace the label/value ids set above with ids keyed on item id and
                // label.
                itemPropertyViewModel.AutomationIdLabel = $"AutomationId_Cardview_Label_{property.ItemId}_{property.Label}";
                itemPropertyViewModel.AutomationIdValue = $"AutomationId_Cardview_Value_{property.ItemId}_{property.Label}";
            }

            return itemPropertyViewModel;

        }

        public static ItemPropertyViewModel Placeholder(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            // Goes through the full factory path, so the placeholder gets the same date, tag and
            // icon handling as a real property before the overrides below.
            var vm = Create(
                new ItemProperty
                {
                    ScreenLabel = "\uF075",
                    Description = "",
                    Value = "\uF076"
                },
                eventAggregator,
                navigationService
            );

            // Gray stands in when the platform is Unknown, otherwise the "EmptyItemLabelColor"
            // resource; both label and value then use the regular font.
            vm.TextColor = DeviceInfo.Platform == DevicePlatform.Unknown
                    ? Color.Gray
                    : (Color)Xamarin.Forms.Application.Current.Resources["EmptyItemLabelColor"];
            vm.LabelFontFamily = FontUtils.GetFontFromResources("VelbeRaRegular");
            vm.ValueFontFamily = FontUtils.GetFontFromResources("VelbeRaRegular");

            return vm;
        }
        #endregion
    }
}
