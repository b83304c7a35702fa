/*
 * Shows one grid card: a header, an optional checkbox icon and up to a fixed number of label/value
 * rows. The constructor looks up the child views once and styles them. Each bind then calls
 * UpdateValues, which sets the header and checkbox from the view model, fills the rows through
 * UpdatePropertyValues, and assigns or clears a fading opacity animation for loading items. The
 * three resource id arrays are read in parallel by index, so row i always pairs the i-th label,
 * value and row layout. When an item has fewer properties than there are rows, the spare rows'
 * labels and values are hidden, so the card can be reused for items of any size.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FFImageLoading;
using Prism;
using System;
using System.Collections.Generic;
using System.Linq;
using VelbeRa.Controls.Droid;
using VelbeRa.Fennofen.Android.Renderers.Cards;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Models;

using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using View = Android.Views.View;
using BindingFlags = System.Reflection.BindingFlags;
using Thickness = Xamarin.Forms.Thickness;

namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    /// <summary>
    /// View holder created by ItemAdapter for non-header positions; the adapter reads Item and View
    /// back from it when binding and when handling clicks.
    /// </summary>
    public class GridItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        /// <summary>
        /// Number of rows found in the constructor and filled on each bind; it must not exceed the
        /// ten entries of each id array below, or the lookups index past the end. The adapter
        /// passes 10.
        /// </summary>
        private readonly int _maxNumberOfElements;
        /// <summary>
        /// Label view ids for rows 0 to 9; entry i belongs with entry i of the value and row-layout
        /// arrays.
        /// </summary>
        private readonly int[] _propertiesDataLabelResIds =
        {
            2131231352, 2131231354, 2131231355, 2131231356, 2131231357,
            2131231358, 2131231359, 2131231360, 2131231361, 2131231353
        };
        private readonly int[] _propertiesDataValueResIds =
        {
            2131231365, 2131231367, 2131231368, 2131231369, 2131231370,
            2131231371, 2131231372, 2131231373, 2131231374, 2131231366
        };
        private readonly int[] _propertiesDataValueViewResIds =
        {
            2131231015, 2131231017, 2131231018, 2131231019,
            2131231020,
            2131231021, 2131231022, 2131231023, 2131231024,
            2131231016
           
        };

        private readonly int _numberColumns;
        private readonly VelbeRa.Controls.Droid.FontManager _fontManager;
        private TextView Header { get; set; }
        private List<TextView> Labels { get; set; } = new List<TextView>();
        private List<CardItem> Values { get; set; } = new List<CardItem>();
        public ListItemViewModel Item { get; private set; }
        private LinearLayout PropertyView { get; set; }
        private List<LinearLayout> PropertyLayouts { get; set; } = new List<LinearLayout>();
        private TextView CheckboxIcon { get; set; }
        
        /// <summary>
        /// Read from the Forms application resources on each access, so a missing key throws when a
        /// card is bound rather than when it is created.
        /// </summary>
        private Color HeaderTextColor => (Color)Xamarin.Forms.Application.Current.Resources["HeaderTextColor"];

        private Color ItemPickerHeaderTextColor =>
            (Color) Xamarin.Forms.Application.Current.Resources["ItemPickerHeaderTextColor"];

        /// <summary>
        /// Null while View is null; the style helpers pass it to ToPx when converting CardsStyle
        /// values.
        /// </summary>
        private Context Context => View?.Context;

        public View View { get; }

        /// <summary>
        /// Child views are looked up and styled only here; UpdateValues later indexes Labels,
        /// Values and PropertyLayouts by row, so the lists are filled in row order.
        /// </summary>
        public GridItemViewHolder(View view, VelbeRa.Controls.Droid.FontManager fontManager, int maxNumberOfElements) : base(view)
        {
            View = view;
            _fontManager = fontManager;
            _maxNumberOfElements = maxNumberOfElements;

            Header = view.FindViewById<TextView>(2131231351);
            CheckboxIcon = view.FindViewById<TextView>(2131231349);
            PropertyView = view.FindViewById<LinearLayout>(2131231025);

            _fontManager.SetFontToControl(Header, "TF-Bold.ttf");
            _fontManager.SetFontToControl(CheckboxIcon, "TF-Regular.ttf");

            // Needs Header and PropertyView, so it must run after the FindViewById calls above.
            UpdateHeaderStyle();
          
            // Row i uses entry i of all three id arrays; with maxNumberOfElements 10 the lists
            // each end up with 10 entries.
            for (var i = 0; i < maxNumberOfElements; i++)
            {
                var label  = view.FindViewById<TextView>(_propertiesDataLabelResIds[i]);
                var value  = view.FindViewById<CardItem>(_propertiesDataValueResIds[i]);
                var layout = view.FindViewById<LinearLayout>(_propertiesDataValueViewResIds[i]);
              
                UpdatePropertyLabelStyle(label);
                UpdatePropertyValueStyle(value);
               
                PropertyLayouts.Add(layout);
                Labels.Add(label);
                Values.Add(value);
            }
        }
        
        /// <summary>
        /// The height is passed straight into the layout params, so it is taken as a pixel value;
        /// the width always fills the parent.
        /// </summary>
        public void SetPropertyViewHeight(int height)
        {
            PropertyView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, height);
        }

        /// <summary>
        /// Runs on every bind and again after a tap. The header colour is first reset to the
        /// default and only changed for selectable items, so a reused card never keeps the picker
        /// colour.
        /// </summary>
        public void UpdateValues(ListItemViewModel item)
        {
            Item                     = item;
            View.ContentDescription  = item.AutomationId;
            Header.Text              = item.Title;
            Header.SetTextColor(HeaderTextColor.ToAndroid());
            _fontManager.SetFontToControl(Header, "TF-Bold.ttf");

            // A non-selectable item hides the checkbox, so a reused card does not keep the state
            // set by an earlier selectable item.
            if (Item.IsSelectable)
            {
                Header.SetTextColor(ItemPickerHeaderTextColor.ToAndroid());
                CheckboxIcon.Visibility = ViewStates.Visible;
                CheckboxIcon.Text = Item.SelectionIcon;
            }
            else
            {
                CheckboxIcon.Visibility = ViewStates.Gone;
            }

            // A failure while filling rows is sent to analytics and not rethrown, so the loading
            // effect below is still applied; rows after the failing one keep what they showed
            // before.
            try
            {
                UpdatePropertyValues(item);
            }
            catch (Exception ex)
            {
                AnalyticsHelper.Exception(ex);
            }
            SetLoadingEffect(item);
        }

        /// <summary>
        /// Fixed style for a value control: full width, side and bottom margins and padding from
        /// CardsStyle with the top set to zero, no vertical scrollbar, text size in dip.
        /// </summary>
        private void UpdatePropertyValueStyle(CardItem value)
        {
            LinearLayout.LayoutParams valueParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            valueParams.SetMargins(CardsStyle.DisplayValueMargin.Left.ToPx(Context), 0, CardsStyle.DisplayValueMargin.Right.ToPx(Context), CardsStyle.DisplayValueMargin.Bottom.ToPx(Context));
            value.LayoutParameters = valueParams;
            value.VerticalScrollBarEnabled = false;
            value.SetPadding(CardsStyle.DisplayValuePadding.Left.ToPx(Context), 0, CardsStyle.DisplayValuePadding.Right.ToPx(Context), CardsStyle.DisplayValuePadding.Bottom.ToPx(Context));
            value.tvText.SetTextSize(global::Android.Util.ComplexUnitType.Dip, CardsStyle.DisplayValueFontSize);
            value.SetFont("TF-Regular.ttf");
        }

        /// <summary>
        /// Fixed style for a label: CardsStyle margins, padding, font size and opacity, with a
        /// semibold font that a bind may later replace with the property's LabelFontFamily.
        /// </summary>
        private void UpdatePropertyLabelStyle(TextView label)
        {
            var customParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            customParams.SetMargins(CardsStyle.Mb05.Left.ToPx(Context), CardsStyle.Mb05.Top.ToPx(Context), CardsStyle.Mb05.Right.ToPx(Context), CardsStyle.Mb05.Bottom.ToPx(Context));
            label.LayoutParameters = customParams;
            label.SetTextSize(global::Android.Util.ComplexUnitType.Dip, CardsStyle.LabelFontSize);
            label.SetPadding(CardsStyle.Px2.Left.ToPx(Context), CardsStyle.Px2.Top.ToPx(Context), CardsStyle.Px2.Right.ToPx(Context), CardsStyle.Px2.Bottom.ToPx(Context));
            label.VerticalScrollBarEnabled = false;
            label.Alpha = CardsStyle.LabelOpacity; 
            _fontManager.SetFontToControl(label, "TF-Semibold.ttf");
        }

        /// <summary>
        /// The header's top margin comes from M1 while its sides and bottom come from M2;
        /// PropertyView gets horizontal padding only.
        /// </summary>
        private void UpdateHeaderStyle()
        {
            var customParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            customParams.SetMargins(CardsStyle.M2.Left.ToPx(Context), CardsStyle.M1.Top.ToPx(Context), CardsStyle.M2.Right.ToPx(Context), CardsStyle.M2.Bottom.ToPx(Context));
            Header.LayoutParameters = customParams;
            Header.SetTextSize(global::Android.Util.ComplexUnitType.Dip, CardsStyle.StepTitleFontSize);

            PropertyView.SetPadding(CardsStyle.P1.Left.ToPx(Context), 0, CardsStyle.P1.Right.ToPx(Context), 0);
        }

        /// <summary>
        /// For each row index, a property at that index fills the label and value by property type
        /// and makes both visible; otherwise both are set to Gone. For example, with 10 rows and 3
        /// properties, rows 0 to 2 are shown and rows 3 to 9 are hidden.
        /// </summary>
        private void UpdatePropertyValues(ListItemViewModel item)
        {
            for (var i = 0; i < _maxNumberOfElements; i++)
            {
                var visibility = ViewStates.Gone;

                if (i < item.Properties.Count)
                {
        
                    Labels[i].Text = item.Properties[i].Label;
                    Labels[i].SetTextColor(item.Properties[i].TextColor.ToAndroid());
                    Labels[i].ContentDescription = item.Properties[i].AutomationIdLabel;
                    
                    // Row layout params are rebuilt on every bind with a zero top margin, so no
                    // earlier margin is kept.
                    LinearLayout.LayoutParams viewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    viewLayoutParams.SetMargins(CardsStyle.MY1.Left.ToPx(Context), 0, CardsStyle.MY1.Right.ToPx(Context), CardsStyle.MY1.Bottom.ToPx(Context));
                    PropertyLayouts[i].LayoutParameters = viewLayoutParams;

                    _fontManager.SetFontToControl(Labels[i], item.Properties[i].LabelFontFamily);
                    // The value control is reset with HideAll before the type branches below, and
                    // each branch then calls only its own Show method or sets text.
                    Values[i].HideAll();
                    Values[i].ContentDescription = item.Properties[i].AutomationIdValue;

                    // A checked box moves the value padding from the outer control to its inner
                    // text view and uses one fixed colour. An unchecked box keeps the default
                    // padding and uses another. Both pass TypedValue to ShowCheckBoxView.
                    if (item.Properties[i].Property is CheckBoxProperty cbProperty)
                    {
                        Values[i].SetTextColor(item.Properties[i].TextColor.ToAndroid());
                        Values[i].SetFont("TF-Regular.ttf");

                        if (cbProperty.TypedValue)
                        {
                            Values[i].SetPadding(0, 0, 0, 0);
                            Values[i].tvText.SetPadding(CardsStyle.DisplayValuePadding.Left.ToPx(Context), 0, CardsStyle.DisplayValuePadding.Right.ToPx(Context), CardsStyle.DisplayValuePadding.Bottom.ToPx(Context));
                            Values[i].Text = cbProperty.DisplayValue;
                            Values[i].SetColor(Color.FromHex("#87fe08").ToAndroid());
                            Values[i].ShowCheckBoxView(cbProperty.TypedValue);
                        }
                        else
                        {
                            Values[i].Text = cbProperty.DisplayValue;
                            Values[i].SetColor(Color.FromHex("#f3f2f3").ToAndroid());
                            Values[i].ShowCheckBoxView(cbProperty.TypedValue);
                        }
                    }
                    else if (item.Properties[i].Property is ToggleButtonProperty toggleButtonProperty)
                    {
                        // The toggle view is shown only when SelectedValueId matches the Id of one
                        // of the Buttons. With no selection or no match, the text is cleared and
                        // the toggle view is not shown. The value font is set in all three cases.
                        if (toggleButtonProperty.SelectedValueId != null)
                        {
                            var button = toggleButtonProperty.Buttons.FirstOrDefault(f =>
                                f.Id == toggleButtonProperty.SelectedValueId);

                            if (button != null)
                            {
                                Values[i].ShowToggleView();
                                Values[i].SetTextColor(item.Properties[i].TextColor.ToAndroid());
                                // The button's Color string is parsed with Color.FromHex.
                                Values[i].SetColor(Color.FromHex(button.Color).ToAndroid());
                                Values[i].Text = button.CaptionText;
                            }
                            else
                                Values[i].Text = string.Empty;
                        }
                        else
                            Values[i].Text = string.Empty;
                        Values[i].SetFont(item.Properties[i].ValueFontFamily);
                    }
                    else if (item.Properties[i].Property is LocationProperty locationProperty)
                    {
                        // Location properties show DisplayLocationValue instead of the usual
                        // DisplayValue.
                        Values[i].Text = item.Properties[i].DisplayLocationValue;
                        Values[i].SetTextColor(item.Properties[i].TextColor.ToAndroid());
                        Values[i].SetFont(item.Properties[i].ValueFontFamily);
                    }
                    else if (item.Properties[i].Property is TagsProperty tagProperty)
                    {
                        // Tags get no text, colour or font here; the padding is cleared and the
                        // tag list is handed to the control.
                        Values[i].SetPadding(0, 0, 0, 0);
                        Values[i].ShowTagView(tagProperty.Tags);
                    }
                    else
                    {
                        // Any other property type is shown as plain DisplayValue text.
                        Values[i].Text = item.Properties[i].DisplayValue;
                        Values[i].SetTextColor(item.Properties[i].TextColor.ToAndroid());
                        Values[i].SetFont(item.Properties[i].ValueFontFamily);
                    }
                    
                    
                    visibility = ViewStates.Visible;
                }
                else
                    visibility = ViewStates.Gone;

                // Only the label and value visibility change; the row layout itself stays visible.
                Values[i].Visibility = visibility;
                Labels[i].Visibility = visibility;
            }
        }

        /// <summary>
        /// Loading items get a new animation on each bind, built from their opacity range; other
        /// items call ClearAnimation so a reused view does not keep the effect.
        /// </summary>
        private void SetLoadingEffect(ListItemViewModel item)
        {
            if (item is LoadingItemViewModel lvm)
                View.Animation = CreateAnimation(lvm);
            else
                View.ClearAnimation();
        }

        /// <summary>
        /// Fades linearly from StartOpacity to EndOpacity over 2000 ms per pass, reversing
        /// direction on each repeat; the model's opacities are cast to float.
        /// </summary>
        private static AlphaAnimation CreateAnimation(VelbeRa.Controls.Layouts.AnimatedStackLayout.ILoadingLayout lvm)
        {
            var alphaAnimation = new AlphaAnimation((float) lvm.StartOpacity, (float) lvm.EndOpacity)
            {
                Duration          = 2000,
                Interpolator      = new LinearInterpolator(),
                RepeatCount       = 1000,
                RepeatMode        = RepeatMode.Reverse
                
            };

            return alphaAnimation;
        }
    }
}
