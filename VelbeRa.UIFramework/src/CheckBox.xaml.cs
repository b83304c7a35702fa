/*
 * Shows a yes/no toggle as two buttons, and the bindable IsChecked value decides which one looks
 * selected. Tapping a button sets IsChecked unless IsReadOnly is true, and each change repaints
 * both buttons with colors from the application resources. A change of binding context also
 * repaints them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBox : ContentView
    {
        /// <summary>
        /// Two-way, so taps write back to the bound source. The callback sets the same value again,
        /// which raises no further change, and then repaints.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            (bindable as CheckBox).UpdateIsChecked((bool)newValue);
        });

        /// <summary>
        /// Changing this does not repaint by itself. Its effect on button visibility appears at the
        /// next repaint.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(CheckBox), false, BindingMode.OneWay);

        public CheckBox()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        void OnCheckClick(object sender, EventArgs e)
        {
            if (IsReadOnly)
                return;

            UpdateIsChecked(true);
        }

        void OnUnCheckClick(object sender, EventArgs e)
        {
            if (IsReadOnly)
                return;

            UpdateIsChecked(false);
        }

        void UpdateIsChecked(bool isChecked)
        {
            IsChecked = isChecked;

            SetCheckboxState();
        }

        void SetCheckboxState()
        {
            // When read-only, the unselected button is hidden. For example, IsChecked true with
            // IsReadOnly true leaves only btnChecked visible.
            if (IsChecked)
            {
                // The keys "Jade", "Gray" and "TransparentCloudGray" must exist in the application
                // resources for these casts.
                btnChecked.BackgroundColor = (Color)Application.Current.Resources["Jade"];
                btnCheckedText.TextColor = Color.Black;
                btnChecked.IsVisible = true;
                btnUnchecked.Opacity = 0.5;
                btnUncheckedText.TextColor = (Color)Application.Current.Resources["Gray"];
                btnUnchecked.IsVisible = !IsReadOnly;
            }
            else
            {
                btnChecked.BackgroundColor = (Color)Application.Current.Resources["TransparentCloudGray"];
                btnCheckedText.TextColor = (Color)Application.Current.Resources["Gray"];
                btnChecked.IsVisible = !IsReadOnly;
                btnUnchecked.Opacity = 1;
                btnUncheckedText.TextColor = Color.Black;
                btnUnchecked.IsVisible = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Repaints here because the first IsChecked value may match the default and raise no
            // change callback.
            SetCheckboxState();
        }
    }
}
