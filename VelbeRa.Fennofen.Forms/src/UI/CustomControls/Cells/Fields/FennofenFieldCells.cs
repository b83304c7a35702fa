using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    /// <summary>Cell of an image field: the picture the field's value points at.</summary>
    public class FennofenImagePropertyViewCell : FennofenBaseCell
    {
        public FennofenImagePropertyViewCell()
        {
            AllowHighlight = false;
        }
    }

    /// <summary>Cell of a whole-number field: editing opens the numeric keyboard.</summary>
    public class FennofenIntegerPropertyViewCell : FennofenBaseCell
    {
        public Keyboard Keyboard => Keyboard.Numeric;
    }

    /// <summary>Cell of a phone-number field: editing opens the telephone keyboard.</summary>
    public class FennofenPhonePropertyViewCell : FennofenBaseCell
    {
        public Keyboard Keyboard => Keyboard.Telephone;
    }
}
