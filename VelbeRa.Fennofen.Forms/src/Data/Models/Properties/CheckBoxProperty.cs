/*
 * Boolean field that can be built from an item property or a script parameter. It shows one of two
 * fixed strings depending on its value and parses string DTO values with bool.TryParse.
 */
using System;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public class CheckBoxProperty : Property<bool>
    {
        public CheckBoxProperty(ItemProperty property) : base(property)
        {
        }

        public CheckBoxProperty(ScriptParameterDTO parameter) : base(parameter)
        {
            // A null parameter or a non-bool value leaves TypedValue as the base constructor set
            // it.
            if (parameter?.Value is bool value)
            {
                TypedValue = value;
            }
        }

        public override TimeSpan Delay => TimeSpan.FromSeconds(0.2);

        /// <inheritdoc />
        public override string DisplayValue
        {
            get
            {
                if (!TypedValue)
                {
                    return "\uF109";
                }

                return "\uF00C";
            }
        }

        public override bool DisplayTypedValue { get; set; }
        /// <summary>
        /// For example, Label "Done" while checked gives "AutomationId_Field_Done_checked".
        /// </summary>
        public string AutomationId => "AutomationId_Field_" + Label + (TypedValue ? "_checked" : "_unchecked");

        /// <summary>
        /// String values parse without regard to case, so "True" gives true, while text such as
        /// "yes" gives false. Non-string values go to the base parser.
        /// </summary>
        protected override bool ParseDtoValue(ItemProperty itemProperty)
        {
            if (itemProperty.Value is string sValue)
            {
                return bool.TryParse(sValue, out bool parsedValue) ? parsedValue : false;
            }
            else
            {
                return base.ParseDtoValue(itemProperty);
            }
        }
    }
}
