using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models;

namespace VelbeRa.Fennofen.Forms.Validation
{
    /// <summary>Checks the fields of a new or updated item before it is saved.</summary>
    public interface IItemValidator
    {
        ValidationResult ValidateNewItemProperties(IEnumerable<IProperty> itemProperties);
        string GetValidationMessageOnItemCreate(List<ItemPropertyDTO> itemProperties);
        string GetValidationMessageOnItemUpdate(ItemDTO item);
    }
}
