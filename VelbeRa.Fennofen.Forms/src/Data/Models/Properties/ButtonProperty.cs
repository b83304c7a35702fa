/*
 * Models a form button as a property: the constructor wires ClickCommand so that each executed
 * click raises ValueChanged with this object as the sender. Dispose drops those subscribers. The
 * value-related get-only members are never assigned here, so they keep their default values.
 */
namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    using System;
    using System.Collections.Generic;
    using VelbeRa.Fennofen.Core.Models;
    using VelbeRa.Fennofen.Dto;
    using VelbeRa.Fennofen.Forms.UI.Commands;

    public sealed class ButtonProperty : IProperty
    {
        #region Properties

        /// <summary>
        /// String concatenation treats a null PropertyId as empty, so "Save" gives
        /// "Save_AutomationId" and null gives "_AutomationId".
        /// </summary>
        public string AutomationId => PropertyId + "_AutomationId";
        public object Value { get; }
        public string Label { get; set; }
        public bool IsSelected { get; set; }
        public bool IsRequired { get; set; }
        public string PropertyId { get; set; }
        /// <summary>
        /// Fixed at null, and UpdateItemId ignores its argument, so GetUniqueId always embeds 0
        /// here.
        /// </summary>
        public int? ItemId => null;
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
        public bool ReadOnly { get; set; }
        public string DisplayValue { get; }
        public string DisplayLocationValue { get; }
        public LocationValue Location { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsAttachment { get; }
        public ItemFieldTypeDTO DtoType { get; set; }
        public TimeSpan Delay { get; }
        public bool IsFilterCriteria { get; set; }

        public System.Windows.Input.ICommand ClickCommand { get; set; }
        public bool IsHidden { get; set; }
        public bool IsExternal { get; set; }
        public bool SetDefaultValueByClient { get; set; }

        #endregion

        #region Events & Delegates

        public event EventHandler<EventArgs> ValueChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public ButtonProperty()
        {
            // If ClickCommand is replaced later, clicks reach ValueChanged only if the new command
            // calls ButtonClicked too.
            ClickCommand = new SingleClickCommand(ButtonClicked);
        }

        #endregion

        #region Useraction handler

        private void ButtonClicked(object obj)
        {
            // Handlers receive null rather than EventArgs.Empty, so they must not dereference the
            // args; with no subscribers nothing happens.
            ValueChanged?.Invoke(this, null);
        }
        #endregion
        #region Implementation

        public void Dispose()
        {
            // Clears only ValueChanged handlers; PropertyChanged subscribers remain attached.
            ValueChanged = null;
        }

        public ItemProperty ToItemPropertyModel()
        {
            return this.ToItemProperty();
        }

        public string GetUniqueId()
        {
            // Null parts become empty or 0, and Label appears twice. PropertyId "p", Label "OK",
            // IsRequired true, everything else null or false gives "p-0-OK---OK-False.0..True".
            return $"{PropertyId ?? string.Empty}-{ValueId ?? default(int)}-{Label}-{PickerId ?? string.Empty}-{LocationValue?.ToString() ?? string.Empty}-{Label}-{IsHidden}.{ItemId ?? default(int)}.{Code ?? string.Empty}.{IsRequired}";
        }

        /// <summary>
        /// Empty body, so ItemId stays null.
        /// </summary>
        public void UpdateItemId(int itemId)
        {
        }

        #endregion
    }
}
