using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using VelbeRa.Controls.Droid;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms.Platform.Android;

namespace VelbeRa.Fennofen.Android.Renderers.Cards
{
    /// <summary>
    /// The value of one property row on a work-item card: plain text, a checkbox mark beside its text, a
    /// toggle button's caption on the button's colour, or a row of coloured tags. HideAll resets a
    /// recycled row before one of them is shown.
    /// </summary>
    public class CardItem : LinearLayout
    {
        private const string CheckMark = "\u2713";

        private readonly TextView _checkBox;
        private readonly LinearLayout _tags;
        private bool _isToggle;

        public CardItem(Context context) : this(context, null)
        {
        }

        public CardItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Horizontal;
            _checkBox = new TextView(context);
            tvText = new TextView(context);
            _tags = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddView(_checkBox);
            AddView(tvText);
            AddView(_tags);
            HideAll();
        }

        public TextView tvText { get; }

        public string Text
        {
            get => tvText.Text;
            set => tvText.Text = value;
        }

        public void SetFont(string fontFileName)
        {
            FontManager.GetInstance(Context).SetFontToControl(tvText, fontFileName);
        }

        public void SetTextColor(Color color)
        {
            tvText.SetTextColor(color);
        }

        /// <summary>The colour of the checkbox mark's box, or of the toggle button behind the caption.</summary>
        public void SetColor(Color color)
        {
            _checkBox.SetBackgroundColor(color);
            if (_isToggle)
            {
                tvText.SetBackgroundColor(color);
            }
        }

        public void HideAll()
        {
            _isToggle = false;
            _checkBox.Visibility = ViewStates.Gone;
            _tags.Visibility = ViewStates.Gone;
            _tags.RemoveAllViews();
            tvText.Visibility = ViewStates.Visible;
            tvText.SetBackgroundColor(Color.Transparent);
        }

        public void ShowCheckBoxView(bool isChecked)
        {
            _checkBox.Text = isChecked ? CheckMark : string.Empty;
            _checkBox.Visibility = ViewStates.Visible;
        }

        public void ShowToggleView()
        {
            _isToggle = true;
        }

        public void ShowTagView(List<Tag> tags)
        {
            tvText.Visibility = ViewStates.Gone;
            foreach (var tag in tags)
            {
                var view = new TextView(Context) { Text = tag.Name };
                if (!string.IsNullOrEmpty(tag.Color))
                {
                    view.SetBackgroundColor(Xamarin.Forms.Color.FromHex(tag.Color).ToAndroid());
                }

                _tags.AddView(view);
            }

            _tags.Visibility = ViewStates.Visible;
        }
    }
}
