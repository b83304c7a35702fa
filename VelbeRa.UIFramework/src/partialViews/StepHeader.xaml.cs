/*
 * A stacked header whose bindable title, subtitle and formatting values can be set from bindings.
 * Two of them push changes straight onto TitleLabel through change callbacks: a new title style
 * class replaces one title-like style class on that label, and new formatted text is copied onto
 * it. The remaining properties only store their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VelbeRa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls.partialViews
{
    public partial class StepHeader : StackLayout
    {
        private bool _isSubHeaderVisible;
        public static readonly BindableProperty HeaderTitleProperty =
        BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(StepHeader));

        /// <summary>
        /// Defaults to "step-title", which contains "title", so the first later change of this
        /// value removes it from the label.
        /// </summary>
        public static readonly BindableProperty HeaderTitleStyleClassProperty =
            BindableProperty.Create(nameof(HeaderTitleStyleClass), typeof(string), typeof(StepHeader), "step-title",
                propertyChanged: (bindable, value, newValue) =>
                {
                    var stepHeader = (StepHeader) bindable;
                    // Only the first style class whose name contains "title" is removed, and the
                    // match is case-sensitive. Any further matching classes stay on the label.
                    var styleClassForRemoval = stepHeader.TitleLabel.StyleClass.FirstOrDefault(styleClass => styleClass.Contains("title"));
                    if (styleClassForRemoval != null)
                        stepHeader.TitleLabel.StyleClass.Remove(styleClassForRemoval);
                    if (newValue is string newStyleClass)
                    {
                        // A new list is built and assigned, rather than inserted into, so the new
                        // class comes first. For example, with ["step-title", "bold"] and a new
                        // value of "large-title", step-title is removed and the label ends with
                        // ["large-title", "bold"].
                        var collection = new List<string> { newStyleClass };
                        collection.AddRange(stepHeader.TitleLabel.StyleClass);
                        stepHeader.TitleLabel.StyleClass = collection;
                    }
                });

        

        public static readonly BindableProperty SubHeaderProperty =
            BindableProperty.Create(nameof(SubHeader), typeof(string), typeof(StepHeader));

        public static readonly BindableProperty IsSubHeaderVisibleProperty =
            BindableProperty.Create(nameof(IsSubHeaderVisible), typeof(bool), typeof(StepHeader));

        public static readonly BindableProperty FormattedTextProperty =
            BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(StepHeader), propertyChanged: (bindable, value, newValue) =>
            {
                var stepHeader = (StepHeader) bindable;
                // A null value leaves the label's previous formatted text in place.
                if (newValue is FormattedString formattedText)
                {
                    stepHeader.TitleLabel.FormattedText = formattedText;
                }
            });

        public static readonly BindableProperty LineBreakModeProperty =
        BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.CharacterWrap,
            BindingMode.OneWay);

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode) GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }
        public string HeaderTitle
        {
            get => (string) GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        public string HeaderTitleStyleClass
        {
            get => (string) GetValue(HeaderTitleStyleClassProperty);
            set => SetValue(HeaderTitleStyleClassProperty, value);
        }

        public string SubHeader
        {
            get => (string) GetValue(SubHeaderProperty);
            set => SetValue(SubHeaderProperty, value);
        }

        public bool IsSubHeaderVisible
        {
            get => (bool) GetValue(IsSubHeaderVisibleProperty);
            set => SetValue(IsSubHeaderVisibleProperty, value);
        }

        public FormattedString FormattedText
        {
            get => (FormattedString) GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        public StepHeader()
        {
            // Both change callbacks use TitleLabel, so this must run before either property can
            // change.
            InitializeComponent();
        }
    }
}
