/*
 * Holds a geographic position field: its coordinates live in Location and are shown as
 * "latitude,longitude" text. The ItemProperty constructor restores a LocationValueModel from the
 * stored JSON value. UpdateLocationProperty obtains permission, reads a best-accuracy position and
 * refreshes the display text. ToItemPropertyModel writes the serialized model back as the value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Plugin.Permissions.Abstractions;

using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Dto;

using Xamarin.Essentials;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public class LocationProperty : Property<string>
    {
        public LocationProperty(ItemProperty property) : base(property)
        {
            ValueId = null;
            // LocationValue comes from the base, and when it is present it replaces Value.
            if (LocationValue != null )
            {
                Value = LocationValue;
            }

            // Reads property.Value rather than the Value assigned above. A null value gives an
            // empty model.
            LocationValueModel = property.Value == null ? new LocationValueModel() : SerializeHelper.Deserialize<LocationValueModel>(property.Value.ToString());

            ReadOnly = property.IsReadOnly;
            SetDefaultValueByClient = property.SetDefaultValueByClient;
            // Missing coordinates stay null, and FormatLocation then joins two empty parts into
            // ",".
            Location.Latitude = property.LocationValue?.Latitude;
            Location.Longitude = property.LocationValue?.Longitude;
            // Both receive the same text, for example latitude 60.17 and longitude 24.94 give
            // "60.17,24.94".
            DisplayTypedValue = FormatLocation();
            TypedValue = FormatLocation();
            
        }

        public LocationProperty(string propertyId, int? valueId, object value, GeoLocation locationValue) : base(propertyId,
            valueId, value, locationValue)
        {
            ValueId = null;
            Value = LocationValue;
        }

        private string _typedValue;
        private string _displayTypedValue;
        public override string TypedValue
        {
            get => _typedValue ?? string.Empty;
            set
            {
                // NotifyValueChanged and OnValueChanged are called even when SetProperty finds the
                // value unchanged.
                SetProperty(ref _typedValue, value);
                NotifyValueChanged();
                OnValueChanged();
            }
        }

        public override string DisplayTypedValue
        {
            get => _displayTypedValue ?? string.Empty;
            set
            {
                SetProperty(ref _displayTypedValue, value);
                OnValueChanged();
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public string AutomationId => "AutomationId_LocationField_" + Label;
        public virtual LocationValueModel LocationValueModel { get; set; } = new LocationValueModel();

        public override ItemProperty ToItemPropertyModel() 
        {
            var itemProperty = base.ToItemPropertyModel();
            // Overwrites whatever value the base wrote with the serialized model.
            itemProperty.Value = SerializeHelper.Serialize(LocationValueModel);
            return itemProperty;
        
        }

        public async Task UpdateLocationProperty()
        {
            IsBusy = true;
            var locationService = AppContainer.Container.Resolve<ILocationService>();
            // Permission is requested only when not already held. Only a Denied status stops the
            // update, and it resets IsBusy first.
            if (!await locationService.HasLocationPermission())
            {
                var status = await locationService.RequestLocationPermission();
                if (status == PermissionStatus.Denied)
                {
                    IsBusy = false;
                    return;
                }
            }

            var currentLocation = await locationService.GetAccurateLocation(GeolocationAccuracy.Best);
            // Value is taken from LocationValueModel as it stands; the new coordinates go only
            // into Location.
            Value = SerializeHelper.Serialize(LocationValueModel);
            Location.Latitude = currentLocation.Latitude;
            Location.Longitude = currentLocation.Longitude;
            // Only DisplayTypedValue is refreshed here, so TypedValue keeps its earlier text.
            DisplayTypedValue = FormatLocation();
            IsBusy = false;
        }

        protected override string ParseDtoValue(ItemProperty dto)
        {
            // Returns null for every dto; the constructor sets the typed text itself from the
            // coordinates.
            return null;
        }

        private string FormatLocation()
        {
            var separator = ",";
            // Invariant culture keeps the decimal point as ".", so the comma separator stays
            // unambiguous on any device locale.
            var values = new[] {Location.Latitude?.ToString(CultureInfo.InvariantCulture), Location.Longitude?.ToString(CultureInfo.InvariantCulture) };
            return string.Join(separator, values);
        }
    }
}
