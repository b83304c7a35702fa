/*
 * Turns a set of item properties into a message naming the required ones left empty. The two DTO
 * methods return an empty string when nothing is missing. The three inputs differ in whether a
 * selected ValueId counts as filled.
 */
using System.Collections.Generic;
using System.Linq;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models;
using LocalizationResources;

namespace VelbeRa.Fennofen.Forms.Validation
{
    public class ItemValidator : IItemValidator
    {
        public ValidationResult ValidateNewItemProperties(IEnumerable<IProperty> itemProperties)
        {
            return new ValidationResult
            {
                ErrorMessage = GetValidationError(itemProperties)
            };
        }
        
        public string GetValidationMessageOnItemCreate(List<ItemPropertyDTO> itemProperties)
        {
            // A required lookup with ValueId 5 and a null Value counts as filled. A required field
            // with Value "" and a null ValueId is listed by its ScreenLabel. A Value of " " counts
            // as filled.
            var missingProps = itemProperties.Where(property =>
                    property.IsRequired
                    && string.IsNullOrEmpty(property.Value?.ToString())
                    && property.ValueId == null)
                .Select(property => property.ScreenLabel)
                .ToList();

            // With two missing labels "Name" and "Date", this gives the FillRequiredFields text
            // followed by "Name, Date".
            return !missingProps.Any()
                ? string.Empty
                : $"{AppResources.FillRequiredFields} {string.Join(", ", missingProps)}";
        }
        
        public string GetValidationMessageOnItemUpdate(ItemDTO item)
        {
            // Unlike the create check, ValueId is ignored here, so a required property with only a
            // ValueId and no Value is reported as missing.
            var missingProps = item.Properties
                .Where(property =>
                    property.IsRequired
                    && string.IsNullOrEmpty(property.Value?.ToString()))
                .Select(property => property.ScreenLabel)
                .ToList();

            return !missingProps.Any()
                ? string.Empty
                : $"{AppResources.FillRequiredFields} {string.Join(", ", missingProps)}";
        }

        private string GetValidationError(IEnumerable<IProperty> itemProperties)
        {
            // Keeps the required properties that have no value and joins their Labels, passing the
            // FillFields text to JoinWithComma.
            return itemProperties
                .Where(p => p.IsRequired)
                .Where(PropertyHasValue)
                .Select(p => p.Label)
                .JoinWithComma(AppResources.FillFields);
        }

        /// <summary>
        /// True when the property is empty: Value is null or prints as "", and ValueId is null.
        /// </summary>
        private bool PropertyHasValue(IProperty property)
        {
            return string.IsNullOrEmpty(property.Value?.ToString())
                && property.ValueId == null;
        }
    }
}
