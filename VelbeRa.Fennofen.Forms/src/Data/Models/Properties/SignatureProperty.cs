/*
 * Wraps a signature field whose value is a SignatureModel. The constructor derives IsSigned and
 * SignatureSource from the stored model, and a tap opens the signature popup with this property as
 * its parameter. When the popup closes, OnCloseSignaturePopUp writes the model back as JSON and
 * raises the notifications and the value change.
 */
using System.Windows.Input;
using Prism.Events;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Popups.SignaturePopup;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    /// <summary>
    /// A signature field. Its value is a SignatureModel (image as a data URI, signer, place, time)
    /// stored as JSON; tapping the field opens the signature popup.
    /// </summary>
    public class SignatureProperty : Property<SignatureModel>
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// A null value becomes an empty SignatureModel, so TypedValue is never null after
        /// construction and EncodedData can be read directly; an empty EncodedData means unsigned.
        /// </summary>
        public SignatureProperty(ItemProperty property, IEventAggregator eventAggregator) : base(property)
        {
            _eventAggregator = eventAggregator;
            if (TypedValue == null)
                TypedValue = new SignatureModel();
            IsSigned = !string.IsNullOrEmpty(TypedValue.EncodedData);
            SignatureSource = TypedValue.EncodedData;
            ShowSignaturePopupCommand = new SingleClickCommand(ShowSignaturePopup);
        }

        public ICommand ShowSignaturePopupCommand { get; }

        public bool IsSigned { get; set; }

        /// <summary>The signature image as a data URI.</summary>
        public string SignatureSource { get; set; }

        public override SignatureModel DisplayTypedValue { get; set; }

        public override string DisplayValue => TypedValue?.WhoSigned;

        public override bool IsHasValue => IsSigned;

        public override string AutomationId => "AutomationId_SignatureField_" + Label;

        /// <summary>The popup saved a new signature into TypedValue: refresh the field and save it.</summary>
        public void OnCloseSignaturePopUp()
        {
            Value = SerializeHelper.Serialize(TypedValue);
            NotifyValueChanged();
            RaiseAllPropertyChanged(nameof(IsSigned), nameof(SignatureSource));
            OnValueChanged();
        }

        /// <summary>
        /// Replaces whatever the base put in Value with the serialized current model, so the saved
        /// value matches TypedValue.
        /// </summary>
        public override ItemProperty ToItemPropertyModel()
        {
            var model = base.ToItemPropertyModel();
            model.Value = SerializeHelper.Serialize(TypedValue);
            return model;
        }

        /// <summary>
        /// An already-deserialized model passes through; otherwise the value's text is read as
        /// JSON, and null or empty text gives an empty model.
        /// </summary>
        protected override SignatureModel ParseDtoValue(ItemProperty itemProperty)
        {
            if (itemProperty.Value is SignatureModel model)
                return model;
            var json = itemProperty.Value?.ToString();
            return string.IsNullOrEmpty(json) ? new SignatureModel() : SerializeHelper.Deserialize<SignatureModel>(json);
        }

        private void ShowSignaturePopup()
        {
            if (!ReadOnly)
            {
                _eventAggregator?.NavigateTo<SignaturePopUpViewModel>(this);
            }
        }
    }
}
