/*
 * Wraps an item property whose value is a JSON array of action buttons, turning each array element
 * into an ActionButton through its DTO form and exposing the list for display next to a bindable
 * command. Its string value carries no data, since parsing gives an empty string for any input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public class ActionButtonsProperty : Property<string>
    {
        public ActionButtonsProperty(ItemProperty property) : base(property)
        {
            // A value that is null or is not a JArray gives an empty list, so ActionButtons is
            // never null after construction.
            ActionButtons = ((property.Value as JArray)?.Select(s => ActionButton.FromDTO(s.ToObject<ActionButtonDTO>())))?.ToList()
                            ?? new List<ActionButton>();
        }

        public ICommand Command { get; set; }
        public List<ActionButton> ActionButtons { get; set; }
        public sealed override string TypedValue { get; set; }

        /// <summary>
        /// True only when at least one button is not hidden; an empty list or all-hidden buttons
        /// count as no value.
        /// </summary>
        public override bool IsHasValue => ActionButtons.Where(p => !p.IsButtonHidden).ToList().Count > 0;

        public bool HasLabel => !string.IsNullOrEmpty(Label);

        public int? SelectedValueId => ValueId;

        public override string AutomationId => "AutomationId_ActionButton_" + Label;

        public override TimeSpan Delay => TimeSpan.FromSeconds(0.2);

        public override string DisplayTypedValue { get; set; }

        /// <inheritdoc />
        public override ItemProperty ToItemPropertyModel() => base.ToItemPropertyModel();

        protected override string ParseDtoValue(ItemProperty itemProperty) => string.Empty;
    }
}
