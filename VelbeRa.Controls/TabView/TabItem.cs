/*
 * Defines the tab kinds and the bindable tab element that TabViewControl reads. TabViewControl
 * reads a TabItem's header texts, flags and colours to build header cells, and shows its Content
 * while it is current. TabViewControl also watches each tab's PropertyChanged, so changing
 * IsHidden, HeaderText, SubHeaderText or Content updates the control.
 */
using Xamarin.Forms;

namespace VelbeRa.Controls.TabView
{
    /// <summary>Kinds of tab the activity center tells apart; the popup names its tabs by the first four, its view model by their second names.</summary>
    public enum TabTypes
    {
        /// <summary>
        /// All, Ongoing, Completed and Alert take 0 to 3.
        /// </summary>
        All,
        Ongoing,
        Completed,
        Alert,
        /// <summary>
        /// Each alias equals the member listed above it; for example, FailedJobs == Alert == 3. A
        /// value can therefore print under either name, and one switch cannot have cases for both.
        /// </summary>
        AllNotifications = All,
        OnGoingJobs = Ongoing,
        CompletedJobs = Completed,
        FailedJobs = Alert
    }

    /// <summary>One tab of a TabViewControl: its header texts and the view it shows when current.</summary>
    public class TabItem : Element
    {
        /// <summary>
        /// Defaults to an empty string, while SubHeaderText defaults to null. TabViewControl adds a
        /// sub-header label only when SubHeaderText is non-empty.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabItem), string.Empty);

        public static readonly BindableProperty SubHeaderTextProperty =
            BindableProperty.Create(nameof(SubHeaderText), typeof(string), typeof(TabItem));

        /// <summary>
        /// TabViewControl puts this view in its content area while the tab is current. A change to
        /// it while current swaps the shown view at once.
        /// </summary>
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabItem));

        /// <summary>
        /// TabViewControl rewrites this flag on every selection, so a value set anywhere else lasts
        /// only until the next one.
        /// </summary>
        public static readonly BindableProperty IsCurrentProperty =
            BindableProperty.Create(nameof(IsCurrent), typeof(bool), typeof(TabItem), false);

        public static readonly BindableProperty IsHiddenProperty =
            BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(TabItem), false);

        /// <summary>
        /// Becomes the background of this tab's header cell. The control rebuilds headers for other
        /// reasons, not for a change to this property alone.
        /// </summary>
        public static readonly BindableProperty CellBackgroundColorProperty =
            BindableProperty.Create(nameof(CellBackgroundColor), typeof(Color), typeof(TabItem), Color.Transparent);

        public static readonly BindableProperty HeaderSelectionUnderlineThicknessProperty =
            BindableProperty.Create(nameof(HeaderSelectionUnderlineThickness), typeof(double), typeof(TabItem), 2d);

        public TabItem()
        {
        }

        public TabItem(string headerText, View content)
        {
            HeaderText = headerText;
            Content = content;
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string SubHeaderText
        {
            get => (string)GetValue(SubHeaderTextProperty);
            set => SetValue(SubHeaderTextProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>True while this tab is the selected one of its TabViewControl.</summary>
        public bool IsCurrent
        {
            get => (bool)GetValue(IsCurrentProperty);
            set => SetValue(IsCurrentProperty, value);
        }

        /// <summary>A hidden tab gets no header.</summary>
        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        public Color CellBackgroundColor
        {
            get => (Color)GetValue(CellBackgroundColorProperty);
            set => SetValue(CellBackgroundColorProperty, value);
        }

        public double HeaderSelectionUnderlineThickness
        {
            get => (double)GetValue(HeaderSelectionUnderlineThicknessProperty);
            set => SetValue(HeaderSelectionUnderlineThicknessProperty, value);
        }

        /// <summary>
        /// A plain property rather than a bindable one, so changing it raises no notification.
        /// </summary>
        public TabTypes TabType { get; set; }
    }
}
