/*
 * Frame and StackLayout subclasses gain a bindable style-class string through a shared helper that
 * splits the string into StyleClass entries. ForceFrame pulses its opacity while IsBusy is set.
 * DashedBorderForceFrame draws its border as a dashed rectangle inside a control template and
 * keeps that rectangle in sync with BorderColor and CornerRadius.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace VelbeRa.Controls.Layouts
{
    /// <summary>Applies a bindable, comma-separated style class string to an element's StyleClass.</summary>
    internal static class BindableStyleClass
    {
        /// <summary>
        /// Every owner registers the property under the same name, "BindableStyleClass". Each
        /// change replaces StyleClass with the split list, so the string is the whole set of
        /// classes.
        /// </summary>
        public static BindableProperty Create<TOwner>() where TOwner : NavigableElement =>
            BindableProperty.Create("BindableStyleClass", typeof(string), typeof(TOwner), null,
                propertyChanged: (b, o, n) => ((NavigableElement)b).StyleClass = Split(n as string));

        /// <summary>
        /// Commas and spaces both separate entries, and blanks are dropped: "card, big  hover"
        /// gives [card, big, hover], and null gives an empty list.
        /// </summary>
        public static IList<string> Split(string classes) =>
            (classes ?? string.Empty).Split(',', ' ').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
    }

    /// <summary>
    /// The app's card frame: a Frame with a bindable style class, a hover flag and a busy state
    /// that pulses the frame while set.
    /// </summary>
    public class ForceFrame : Frame
    {
        public static readonly BindableProperty HasHoverEffectProperty = BindableProperty.Create(nameof(HasHoverEffect), typeof(bool), typeof(ForceFrame), false);

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ForceFrame), false,
            propertyChanged: (b, o, n) => ((ForceFrame)b).OnIsBusyChanged((bool)n));

        public static readonly BindableProperty BindableStyleClassProperty = Layouts.BindableStyleClass.Create<ForceFrame>();

        public bool HasHoverEffect
        {
            get => (bool)GetValue(HasHoverEffectProperty);
            set => SetValue(HasHoverEffectProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string BindableStyleClass
        {
            get => (string)GetValue(BindableStyleClassProperty);
            set => SetValue(BindableStyleClassProperty, value);
        }

        /// <summary>
        /// Any running pulse is aborted first, so turning IsBusy on twice never stacks two
        /// animations, and turning it off stops the pulse at once.
        /// </summary>
        private void OnIsBusyChanged(bool isBusy)
        {
            const string animationName = "ForceFrameBusy";
            this.AbortAnimation(animationName);
            if (!isBusy)
            {
                Opacity = 1;
                return;
            }

            // Each 1000 ms cycle fades the opacity from 1 to 0.5 in the first half and back to 1
            // in the second. The repeat callback re-reads IsBusy, so the cycle loops only while it
            // stays true.
            new Animation
            {
                { 0, 0.5, new Animation(v => Opacity = v, 1, 0.5) },
                { 0.5, 1, new Animation(v => Opacity = v, 0.5, 1) }
            }.Commit(this, animationName, length: 1000, repeat: () => IsBusy);
        }
    }

    /// <summary>
    /// A ForceFrame drawn with a dashed border (placeholder tiles): its content sits over a
    /// dashed rectangle in BorderColor (gray when none is set) with the frame's corner radius.
    /// </summary>
    public class DashedBorderForceFrame : ForceFrame
    {
        /// <summary>
        /// This stays null until the control template is built, which is why UpdateBorder checks
        /// it.
        /// </summary>
        private Xamarin.Forms.Shapes.Rectangle _border;

        public DashedBorderForceFrame()
        {
            // A shadow would sit outside the dashed outline, so it is turned off.
            HasShadow = false;
            // The border is added before the ContentPresenter, so it is drawn beneath the content.
            // It is InputTransparent, so taps reach the content.
            ControlTemplate = new ControlTemplate(() =>
            {
                _border = new Xamarin.Forms.Shapes.Rectangle
                {
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 4, 4 },
                    InputTransparent = true
                };
                // The current BorderColor and CornerRadius are applied as soon as the rectangle
                // exists, because any earlier change found _border null.
                UpdateBorder();
                return new Grid { Children = { _border, new ContentPresenter() } };
            });
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only these two properties affect the dashed rectangle, so other changes skip the
            // update.
            if (propertyName == BorderColorProperty.PropertyName || propertyName == CornerRadiusProperty.PropertyName)
                UpdateBorder();
        }

        private void UpdateBorder()
        {
            if (_border == null)
                return;

            // A border color left at Default or set to Transparent would make the dashes
            // invisible, so Gray is used instead.
            _border.Stroke = new SolidColorBrush(BorderColor == Color.Default || BorderColor == Color.Transparent ? Color.Gray : BorderColor);
            // The frame's single corner radius is used for both axes, so the corners are circular
            // arcs.
            _border.RadiusX = _border.RadiusY = CornerRadius;
        }
    }

    /// <summary>A StackLayout with a bindable style class.</summary>
    public class StylableStackLayout : StackLayout
    {
        public static readonly BindableProperty BindableStyleClassProperty = Layouts.BindableStyleClass.Create<StylableStackLayout>();

        public string BindableStyleClass
        {
            get => (string)GetValue(BindableStyleClassProperty);
            set => SetValue(BindableStyleClassProperty, value);
        }
    }
}
