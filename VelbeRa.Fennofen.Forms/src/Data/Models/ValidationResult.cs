/*
 * A result is valid exactly when ErrorMessage is null or empty; the signature variant adds a size
 * flag.
 */
namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class ValidationResult
    {
        public bool IsValid => string.IsNullOrEmpty(ErrorMessage);

        public string ErrorMessage { get; set; }
    }

    public class SignatureValidationResult : ValidationResult
    {
        public bool IsSignatureTooLarge { get; set; }
    }
}
