/*
 * Models an item's field for the edit screens. Property<T> keeps the stored value (Value, as the
 * server sends and stores it) in step with the control's typed value, converting between them with
 * ConvertValue and ToValue. At load it snapshots the value, value id and selected ids, and
 * IsModified compares the current snapshot with that one until AcceptChanges takes a new one. User
 * edits through TypedValue notify the bindings and raise ValueChanged, delayed by Delay.
 * PropertyModelExtensions turns any IProperty back into its stored ItemProperty, and GeoLocation
 * is the position that stored form carries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Models
{
    /// <summary>
    /// A field of an item as the screens show and edit it.
    /// </summary>
    public interface IProperty : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Used to find the field in UI tests; Property&lt;T&gt; builds it from Label.
        /// </summary>
        string AutomationId { get; }
        object Value { get; }
        string Label { get; set; }
        bool IsSelected { get; set; }
        bool IsRequired { get; set; }
        string PropertyId { get; set; }
        int? ItemId { get; }
        int? ValueId { get; set; }
        int? ListId { get; set; }
        List<int> SelectedValueIds { get; set; }
        List<string> SelectedExternalIds { get; set; }
        List<IProperty> ItemProperties { get; set; }
        string PickerId { get; set; }
        string Code { get; }
        GeoLocation LocationValue { get; set; }
        bool IsHasValue { get; }
        bool HasDisplayValue { get; }
        bool ReadOnly { get; set; }
        string DisplayValue { get; }
        string DisplayLocationValue { get; }
        LocationValue Location { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        bool IsAttachment { get; }
        ItemFieldTypeDTO DtoType { get; set; }
        /// <summary>
        /// How long ValueChanged waits after the last edit; zero raises it at once.
        /// </summary>
        TimeSpan Delay { get; }
        bool IsFilterCriteria { get; set; }
        bool IsHidden { get; set; }
        bool IsExternal { get; set; }
        bool SetDefaultValueByClient { get; set; }

        /// <summary>
        /// Raised for edits through TypedValue only, not on load and not when the raw Value or
        /// ValueId is set.
        /// </summary>
        event EventHandler<EventArgs> ValueChanged;

        ItemProperty ToItemPropertyModel();
        string GetUniqueId();
        void UpdateItemId(int itemId);

        /// <summary>Name of the typed value member, for change notifications (nameof(IProperty.TypedValue)).</summary>
        public static class TypedValue
        {
        }
    }

    public interface IProperty<T> : IProperty
    {
        T TypedValue { get; set; }
        T DisplayTypedValue { get; set; }
    }

    /// <summary>
    /// Base of the typed item fields: holds the value as the server sends it (Value) and as the
    /// control edits it (TypedValue), keeps both in step, tracks changes against the loaded value
    /// and raises ValueChanged (after Delay) when the user changes it.
    /// </summary>
    public abstract class Property<T> : IProperty<T>
    {
        private T _typedValue;
        private object _value;
        private string _label;
        private bool _isSelected;
        private bool _isRequired;
        private bool _readOnly;
        private int? _valueId;
        private List<int> _selectedValueIds;
        private List<string> _selectedExternalIds;
        /// <summary>
        /// The wait for a delayed ValueChanged that is still running; a newer edit or Dispose
        /// cancels it.
        /// </summary>
        private CancellationTokenSource _pendingValueChanged;
        /// <summary>
        /// The snapshot text from SnapshotValue taken at load or at AcceptChanges; IsModified
        /// compares against it.
        /// </summary>
        private object _originalValue;

        protected Property()
        {
            // Every constructor starts from empty selection lists; the ItemProperty constructor
            // may replace the value id list with null.
            SelectedValueIds = new List<int>();
            SelectedExternalIds = new List<string>();
        }

        /// <summary>
        /// Sets the backing fields directly, so loading raises neither PropertyChanged nor
        /// ValueChanged. SelectedValueIds becomes null when the stored field has none, while
        /// SelectedExternalIds keeps an empty list. ParseDtoValue is virtual and runs here, before
        /// any subclass constructor body, so an override cannot rely on the subclass's own fields
        /// yet.
        /// </summary>
        protected Property(ItemProperty property) : this()
        {
            if (property == null)
            {
                return;
            }

            PropertyId = property.PropertyId;
            _label = property.ScreenLabel;
            Description = property.Description;
            Code = property.Code;
            DtoType = property.ItemFieldType;
            ItemId = property.ItemId;
            _valueId = property.ValueId;
            _readOnly = property.IsReadOnly;
            _isRequired = property.IsRequired;
            IsHidden = property.IsHidden;
            IsExternal = property.IsExternal;
            PickerId = property.PickerId;
            SetDefaultValueByClient = property.SetDefaultValueByClient;
            _selectedValueIds = property.SelectedValueIds?.ToList();
            _selectedExternalIds = property.SelectedExternalIds?.ToList() ?? new List<string>();
            // Fills both the loaded position (LocationValue) and the editable one (Location);
            // ToItemProperty later writes Location back.
            if (property.LocationValue != null)
            {
                LocationValue = new GeoLocation(property.LocationValue.Latitude, property.LocationValue.Longitude);
                Location.Latitude = property.LocationValue.Latitude;
                Location.Longitude = property.LocationValue.Longitude;
            }

            _value = property.Value;
            _typedValue = ParseDtoValue(property);
            // Taken last, after the value, value id and selections are set, so a freshly loaded
            // field is not modified.
            _originalValue = SnapshotValue();
        }

        /// <summary>
        /// Keeps only the raw value: TypedValue stays default(T), and no value id or selections are
        /// set.
        /// </summary>
        protected Property(ScriptParameterDTO parameter) : this()
        {
            if (parameter == null)
            {
                return;
            }

            PropertyId = parameter.ParameterId;
            _label = parameter.ScreenLabel;
            DtoType = parameter.Type;
            Description = parameter.Explanation;
            _isRequired = parameter.IsRequired;
            _value = parameter.Value;
            _originalValue = SnapshotValue();
        }

        protected Property(string propertyId, int? valueId, object value, GeoLocation locationValue = null) : this()
        {
            PropertyId = propertyId;
            _valueId = valueId;
            _value = value;
            LocationValue = locationValue;
            if (locationValue != null)
            {
                Location.Latitude = locationValue.Latitude;
                Location.Longitude = locationValue.Longitude;
            }

            // TypedValue is filled only when the value already is a T. For example, the text "5"
            // given to a Property<int> leaves TypedValue at 0 while Value stays "5".
            if (value is T typed)
            {
                _typedValue = typed;
            }

            _originalValue = SnapshotValue();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgs> ValueChanged;

        #region Values

        public object Value
        {
            get => _value;
            set
            {
                // A control bound to Value with the typed value (a date or time cell) edits the field.
                if (typeof(T).IsValueType && value is T typed && !EqualityComparer<T>.Default.Equals(_typedValue, typed))
                {
                    // Routing through TypedValue stores Value in its normalised text form and
                    // raises ValueChanged. When the typed value is unchanged, the condition fails
                    // and the boxed T is stored raw below.
                    TypedValue = typed;
                    return;
                }

                // Any other value, including one for a reference-type T, is stored as given. The
                // bindings are told, but ValueChanged is not raised and TypedValue is not parsed
                // again.
                if (SetProperty(ref _value, value))
                {
                    NotifyValueChanged();
                }
            }
        }

        /// <summary>
        /// The edited value. Setting it also writes Value, notifies the bindings and raises
        /// ValueChanged after Delay, unless the field is read-only.
        /// </summary>
        public virtual T TypedValue
        {
            get => _typedValue;
            set
            {
                // Equal values stop here, so setting the same value again sends no notifications
                // and no ValueChanged.
                if (EqualityComparer<T>.Default.Equals(_typedValue, value))
                {
                    return;
                }

                _typedValue = value;
                // Value gets the stored text form: 1.5 becomes "1.5" and true becomes "true" in
                // any culture.
                _value = ToValue(value);
                RaisePropertyChanged(nameof(TypedValue));
                NotifyValueChanged();
                // Runs last, so ValueChanged listeners see the new Value. A read-only field still
                // takes the value; only the event is withheld.
                OnValueChanged();
            }
        }

        public virtual T DisplayTypedValue { get; set; }

        public virtual string DisplayValue => FormatValue(TypedValue);

        public virtual bool HasDisplayValue => !string.IsNullOrEmpty(DisplayValue);

        /// <summary>
        /// Either a value or any selection counts: empty text with SelectedValueIds [3] still has a
        /// value. For a value-type T every value counts, so an int field holding 0 has a value.
        /// </summary>
        public virtual bool IsHasValue => HasValue(TypedValue) || (SelectedValueIds?.Count ?? 0) > 0 || (SelectedExternalIds?.Count ?? 0) > 0;

        public virtual string DisplayLocationValue => LocationValue?.ToString() ?? string.Empty;

        /// <summary>True while the value differs from the one the field was loaded with.</summary>
        public bool IsModified => !Equals(_originalValue, SnapshotValue());

        /// <summary>A required field without a value is not valid.</summary>
        public virtual bool IsValid => !IsRequired || IsHasValue;

        /// <summary>Placeholder text is shown for an editable empty field.</summary>
        public virtual bool IsShowPlaceholder => !ReadOnly && !IsHasValue;

        /// <summary>Makes the current value the unchanged baseline.</summary>
        public void AcceptChanges() => _originalValue = SnapshotValue();

        #endregion

        #region Field description

        public virtual string AutomationId => "AutomationId_Field_" + Label;

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public string Description { get; set; }
        public string PropertyId { get; set; }
        public string Code { get; set; }
        public ItemFieldTypeDTO DtoType { get; set; }
        public string PickerId { get; set; }
        public int? ItemId { get; set; }
        public int? ListId { get; set; }
        public List<IProperty> ItemProperties { get; set; }

        /// <summary>The numeric part of PropertyId ("sf12" gives 12); null when it has none.</summary>
        public int? FieldId
        {
            get
            {
                // Collects every digit anywhere in the id: "a1b2" gives 12. No digits gives "" and
                // so null, as does a run of digits too long for an int.
                var digits = new string((PropertyId ?? string.Empty).Where(char.IsDigit).ToArray());
                return int.TryParse(digits, out var id) ? id : (int?)null;
            }
        }

        public int? ValueId
        {
            get => _valueId;
            set
            {
                // A new value id updates the bindings like a value change, but does not raise
                // ValueChanged.
                if (SetProperty(ref _valueId, value))
                {
                    NotifyValueChanged();
                }
            }
        }

        public List<int> SelectedValueIds
        {
            get => _selectedValueIds;
            set
            {
                // Only a new list instance notifies; adding to the current list raises nothing.
                if (SetProperty(ref _selectedValueIds, value))
                {
                    NotifyValueChanged();
                }
            }
        }

        public List<string> SelectedExternalIds
        {
            get => _selectedExternalIds;
            // Unlike SelectedValueIds, this announces only itself, so IsHasValue bindings are not
            // refreshed.
            set => SetProperty(ref _selectedExternalIds, value);
        }

        public virtual bool ReadOnly
        {
            get => _readOnly;
            set
            {
                // Placeholder visibility depends on ReadOnly, so it is announced together with it.
                if (SetProperty(ref _readOnly, value))
                {
                    RaisePropertyChanged(nameof(IsShowPlaceholder));
                }
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set => SetProperty(ref _isRequired, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public virtual bool IsAttachment => false;
        public bool IsFilterCriteria { get; set; }
        public bool IsHidden { get; set; }
        public bool IsExternal { get; set; }
        public bool SetDefaultValueByClient { get; set; }
        public bool ShowOnCreate { get; set; }

        /// <summary>How long ValueChanged waits for further edits before it is raised.</summary>
        public virtual TimeSpan Delay => TimeSpan.Zero;

        #endregion

        #region Location

        public GeoLocation LocationValue { get; set; }
        public LocationValue Location { get; set; } = new LocationValue();

        public double Latitude
        {
            get => Location?.Latitude ?? 0;
            // Creates Location on the first write when there is none; reading without one gives 0.
            set => (Location ?? (Location = new LocationValue())).Latitude = value;
        }

        public double Longitude
        {
            get => Location?.Longitude ?? 0;
            set => (Location ?? (Location = new LocationValue())).Longitude = value;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Reads the typed value from the stored field: a T as is, JSON through its own
        /// deserialisation, text and numbers converted with the invariant culture, anything that
        /// does not fit gives default(T).
        /// </summary>
        protected virtual T ParseDtoValue(ItemProperty itemProperty) => ConvertValue<T>(itemProperty?.Value);

        public virtual ItemProperty ToItemPropertyModel()
        {
            // The extension copies what the interface exposes. Value is then replaced by the typed
            // value's stored form, keeping the raw Value when that form is null, and Description
            // is added because the interface lacks it.
            var model = this.ToItemProperty();
            model.Value = ToValue(TypedValue) ?? Value;
            model.Description = Description;
            return model;
        }

        /// <summary>
        /// Joins the property id, value id, label, hidden flag, item id and code, with missing ones
        /// becoming 0 or empty. For example, PropertyId "sf12", Label "Name" and ItemId 5, with no
        /// value id or code, give "sf12-0-Name-False.5.".
        /// </summary>
        public virtual string GetUniqueId() =>
            $"{PropertyId ?? string.Empty}-{ValueId ?? default}-{Label ?? string.Empty}-{IsHidden}.{ItemId ?? default}.{Code ?? string.Empty}";

        public void UpdateItemId(int itemId) => ItemId = itemId;

        /// <summary>
        /// Converts a raw stored value to TV by trying, in order: null gives default, a TV is
        /// returned as is, then JSON tokens, then text and other values. Nullable targets use their
        /// underlying type, so "7" converted to int? gives 7.
        /// </summary>
        internal static TV ConvertValue<TV>(object value)
        {
            if (value == null)
            {
                return default;
            }

            if (value is TV typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(TV)) ?? typeof(TV);
            try
            {
                if (value is JToken token)
                {
                    // A JSON null gives default instead of letting ToObject fail for value types.
                    return token.Type == JTokenType.Null ? default : token.ToObject<TV>();
                }

                if (value is string text)
                {
                    // Blank text means no value for every target but string; for example, " "
                    // converted to int gives 0.
                    if (string.IsNullOrWhiteSpace(text) && target != typeof(string))
                    {
                        return default;
                    }

                    if (target == typeof(DateTime))
                    {
                        // Dates are read in the invariant culture and keep their UTC or local
                        // kind.
                        return (TV)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    }

                    // Text meant for any type other than a primitive, decimal, string or enum is
                    // read as JSON.
                    if (!target.IsPrimitive && target != typeof(decimal) && target != typeof(string) && !target.IsEnum)
                    {
                        return JsonConvert.DeserializeObject<TV>(text);
                    }
                }

                if (target == typeof(string))
                {
                    return (TV)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                if (target.IsEnum)
                {
                    // Enum names match ignoring case, and a number written as text parses too.
                    return (TV)Enum.Parse(target, value.ToString(), true);
                }

                // The remaining values go through ChangeType in the invariant culture: "12" to int
                // gives 12, and "1.5" to double gives 1.5 whatever the device culture.
                return (TV)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is JsonException || e is ArgumentException || e is OverflowException)
            {
                // Text that does not parse, like "abc" for an int, gives default(TV); other
                // exception types still propagate.
                return default;
            }
        }

        /// <summary>
        /// The stored form of a typed value. Text stays as it is, dates become invariant sortable
        /// "s" text, and bools become lowercase "true"/"false", since bool's own ToString gives
        /// "True". Other formattable values become invariant text. The DateTime case must stay
        /// above IFormattable, which it would also match.
        /// </summary>
        private static object ToValue(T value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return s;
                case DateTime d:
                    return d.ToString("s", CultureInfo.InvariantCulture);
                case bool b:
                    return b ? "true" : "false";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Display text uses the device culture, so 1.5 may show as "1,5" while the stored form
        /// stays invariant.
        /// </summary>
        private static string FormatValue(T value) => value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value?.ToString();

        /// <summary>
        /// Whitespace-only text and empty collections count as no value; any other non-null value,
        /// including 0 or false, counts.
        /// </summary>
        private static bool HasValue(T value)
        {
            switch (value)
            {
                case null:
                    return false;
                case string s:
                    return !string.IsNullOrWhiteSpace(s);
                case System.Collections.ICollection c:
                    return c.Count > 0;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The fingerprint for IsModified: the stored form of the typed value (or the raw value
        /// when that form is null) as JSON, then the value id, then the selected ids in list order.
        /// External ids and location are left out, so changing only those does not mark the field
        /// modified.
        /// </summary>
        private object SnapshotValue() =>
            $"{JsonConvert.SerializeObject(ToValue(_typedValue) ?? _value)}|{_valueId}|{string.Join(",", _selectedValueIds ?? new List<int>())}";

        #endregion

        #region Notification

        /// <summary>
        /// Raises ValueChanged once the value has been left alone for Delay; a change within that
        /// time restarts the wait, so only the last of a burst of edits is reported.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // Read-only fields never raise ValueChanged.
            if (ReadOnly)
            {
                return;
            }

            // Cancels any wait still running, so of several edits within Delay only the last one
            // is reported.
            _pendingValueChanged?.Cancel();
            if (Delay <= TimeSpan.Zero)
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // For example, with a Delay of 500 ms, edits at 0 ms and 200 ms cancel the first wait
            // and raise the event once, near 700 ms. The event is raised on a thread-pool thread,
            // so listeners must move to the UI thread themselves.
            var cts = _pendingValueChanged = new CancellationTokenSource();
            Task.Delay(Delay, cts.Token).ContinueWith(t =>
            {
                // Checks this wait's own token, because the field may already hold a newer wait.
                if (!t.IsCanceled && !cts.IsCancellationRequested)
                {
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }, TaskScheduler.Default);
        }

        /// <summary>Tells the bindings that the value and everything shown from it changed.</summary>
        protected void NotifyValueChanged() =>
            RaiseAllPropertyChanged(nameof(Value), nameof(DisplayValue), nameof(HasDisplayValue), nameof(IsHasValue), nameof(IsShowPlaceholder));

        /// <summary>An update is refused for a read-only field.</summary>
        protected virtual bool CanUpdateValue(T value) => !ReadOnly;

        protected bool SetProperty<TV>(ref TV field, TV value, [CallerMemberName] string propertyName = null)
        {
            // Returns true only on a real change, so callers can chain dependent notifications;
            // the calling member's name becomes the property name.
            if (EqualityComparer<TV>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void RaiseAllPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                RaisePropertyChanged(name);
            }
        }

        protected Task<TR> RunOnUiThreadAsync<TR>(Func<TR> func) => Utils.UiThread.InvokeAsync(func);

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Cancels a pending delayed event and drops all listeners, so no ValueChanged arrives
        /// after disposal.
        /// </summary>
        public virtual void Dispose()
        {
            _pendingValueChanged?.Cancel();
            ValueChanged = null;
        }

        #endregion
    }

    /// <summary>
    /// A missing ItemId becomes 0, and both selection lists are copied, with null staying null.
    /// Location?.Latitude is null only when Location itself is null, since Latitude is a double, so
    /// a field that has a Location always sends a position, 0,0 included.
    /// </summary>
    public static class PropertyModelExtensions
    {
        /// <summary>The stored form of a field, with everything the interface exposes.</summary>
        public static ItemProperty ToItemProperty(this IProperty property) => new ItemProperty
        {
            PropertyId = property.PropertyId,
            ItemId = property.ItemId ?? 0,
            ScreenLabel = property.Label,
            Code = property.Code,
            ItemFieldType = property.DtoType,
            Value = property.Value,
            ValueId = property.ValueId,
            SelectedValueIds = property.SelectedValueIds?.ToList(),
            SelectedExternalIds = property.SelectedExternalIds?.ToList(),
            IsReadOnly = property.ReadOnly,
            IsRequired = property.IsRequired,
            IsHidden = property.IsHidden,
            IsExternal = property.IsExternal,
            PickerId = property.PickerId,
            SetDefaultValueByClient = property.SetDefaultValueByClient,
            // The position as edited (Location; a location field's GPS tap sets it), not as loaded.
            LocationValue = property.Location?.Latitude == null ? null : new LocationValue { Latitude = property.Location.Latitude, Longitude = property.Location.Longitude }
        };
    }

    /// <summary>A position; shown as "latitude,longitude" with a dot as decimal mark.</summary>
    public class GeoLocation
    {
        public GeoLocation()
        {
        }

        public GeoLocation(double? latitude, double? longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        /// <summary>
        /// A missing half prints as empty: latitude 52.5 without a longitude gives "52.5,", and
        /// both missing gives an empty string.
        /// </summary>
        public override string ToString() =>
            Latitude.HasValue || Longitude.HasValue
                ? $"{Latitude?.ToString(CultureInfo.InvariantCulture)},{Longitude?.ToString(CultureInfo.InvariantCulture)}"
                : string.Empty;
    }
}
