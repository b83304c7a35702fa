/*
 * Holds a related item's id as text and can be built either from a stored ItemProperty or from a
 * script parameter. Both paths turn positive integers into their decimal text and zero or negative
 * integers into empty text.
 */
using System;

using Prism.Events;

using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public sealed class ItemRelationProperty : Property<string>
    {
        #region Constructors

        public ItemRelationProperty(ItemProperty property, IEventAggregator eventAggregator) : base(property)
        {
            EventAggregator = eventAggregator;
        }

        public ItemRelationProperty(ScriptParameterDTO parameter, IEventAggregator eventAggregator) : base(parameter)
        {
            EventAggregator = eventAggregator;

            // A null or non-numeric parameter leaves TypedValue untouched, whereas ParseDtoValue
            // returns empty text in that case.
            if (parameter?.Value != null && int.TryParse(parameter.Value.ToString(), out int valueId))
            {
                TypedValue = valueId > 0 ? valueId.ToString() : string.Empty;
            }
        }

        #endregion

        #region Properties

        public IEventAggregator EventAggregator { get; set; }

        public override string DisplayValue => TypedValue;
        public override string DisplayTypedValue { get; set; }

        public DateTime? LastTimeOpened { get; set; }

        #endregion

        protected override string ParseDtoValue(ItemProperty itemProperty)
        {
            // For example, "15" gives "15", while "-1" and "abc" both give "".
            if (itemProperty.Value != null && int.TryParse(itemProperty.Value.ToString(), out int id))
            {
                return id > 0 ? id.ToString() : string.Empty;
            }

            return string.Empty;
        }
    }
}
