/*
 * A read-only form label that implements the string property contract but holds only a caption, an
 * optional description and identifying fields, never a value. It can be built from plain text or
 * from an ItemProperty, whose screen label, description, field type, code and property id it
 * copies. Most value-related members are auto-properties left at their defaults, and ReadOnly is
 * fixed to true. GetUniqueId joins the identifying fields into one key.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using ItemFieldTypeDTO = VelbeRa.Fennofen.Dto.ItemFieldTypeDTO;
using LocationValue = VelbeRa.Fennofen.Dto.LocationValue;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{ 
    public class LabelProperty : IProperty<string>
    {
        
        /// <summary>
        /// The two text constructors fix the type to Label and leave Code and PropertyId null, so
        /// those parts of GetUniqueId come out empty.
        /// </summary>
        public LabelProperty(string label)
        {
            Label = label;
            DtoType = ItemFieldTypeDTO.Label;
            IsModified = false;
        }

        public LabelProperty(string label, string description)
        {
            Label = label;
            DtoType = ItemFieldTypeDTO.Label;
            Description = description;
            IsModified = false;
        }

        public LabelProperty(ItemProperty property)
        {
            Label = property.ScreenLabel;
            Description = property.Description;
            // The field type is taken from the source, so it need not be Label here.
            DtoType = property.ItemFieldType;
            IsModified = false;
            Code = property.Code;
            PropertyId = property.PropertyId;
        }
        public bool IsAttachment { get; }
        public ItemFieldTypeDTO DtoType { get; set; }
        public object Value { get; }
        public string Label { get; set; }
        public bool IsSelected { get; set; }
        public bool IsRequired { get; set; }
        public string PropertyId { get; set; }
        public int? ItemId { get; private set; }
        public int? ValueId { get; set; }
        public int? ListId { get; set; }
        public List<int> SelectedValueIds { get; set; }
        public List<string> SelectedExternalIds { get; set; }
        public List<IProperty> ItemProperties { get; set; }
        public string PickerId { get; set; }
        public string Code { get; }
        public GeoLocation LocationValue { get; set; }
        public bool IsHasValue { get; }
        public bool HasDisplayValue { get; }
        /// <summary>
        /// A null label yields just the prefix.
        /// </summary>
        public string AutomationId => "AutomationId_Section_" + Label;
        public bool ReadOnly
        {
            get => true;
            // Assignments are ignored, so the entry stays read-only whatever a caller sets.
            set { }
        }

        /// <summary>
        /// With only a getter, the constructors' assignments are the sole writes, and they set
        /// false.
        /// </summary>
        public bool IsModified { get; }
        public string DisplayValue { get; }
        public event EventHandler<EventArgs> ValueChanged;
        public TimeSpan Delay => TimeSpan.Zero;
        public bool IsFilterCriteria { get; set; }
        public string TypedValue { get; set; }
        public string Description { get; set; }
        public LocationValue Location { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public LocationValueModel LocationValueModel { get; set; }
        public string DisplayTypedValue { get; set; }
        public string DisplayLocationValue { get; }
        public bool IsHidden { get; set; }
        public bool IsExternal { get; set; }
        public bool SetDefaultValueByClient { get; set; }
        public void Dispose()
        {

        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// The private setter makes this the only way to change ItemId after construction.
        /// </summary>
        public void UpdateItemId(int itemId) => ItemId = itemId;
        
        public ItemProperty ToItemPropertyModel()
        {
            return this.ToItemProperty();
        }

        /// <summary>
        /// Null parts become empty text or their default, e.g. PropertyId "P1", no ValueId, Label
        /// "Name", not hidden, ItemId 5, no Code gives "P1-0-Name-False.5.".
        /// </summary>
        public string GetUniqueId()
        {
            return $"{PropertyId ?? string.Empty}-{ValueId ?? default}-{Label ?? string.Empty}-{IsHidden}.{ItemId ?? default}.{Code ?? string.Empty}";
        }
    }
}
