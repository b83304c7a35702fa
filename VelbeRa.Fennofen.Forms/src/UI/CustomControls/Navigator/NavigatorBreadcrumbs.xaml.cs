/*
 * Breadcrumb bar that shows a logo, a workspace and a list, with slash separators between them.
 * The bindable properties show or hide the separators as their values change. A change of binding
 * context can dim some labels, depending on flags in the view model. Whenever the FlexLayout
 * resizes, the workspace label's width is recomputed so that the logo, first slash and workspace
 * stay within half the layout's width, unless there is spare room at the end of the row.
 */
using System;
using System.Windows.Input;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigatorBreadcrumbs : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// <see cref="WorkspaceProperty"/>
        /// </summary>
        public static readonly BindableProperty WorkspaceProperty = BindableProperty.Create(nameof(Workspace), typeof(WorkspaceModel), typeof(NavigatorBreadcrumbs), null,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as NavigatorBreadcrumbs).FirstSlashLabel.IsVisible = newValue != null;
            });

        /// <summary>
        /// Setting a non-null workspace shows FirstSlashLabel through the property-changed
        /// callback; setting it to null hides that separator again.
        /// </summary>
        public WorkspaceModel Workspace {
            get => (WorkspaceModel) GetValue(WorkspaceProperty);
            set => SetValue(WorkspaceProperty, value);
        }

        /// <summary>
        /// <see cref="ListNameProperty"/>
        /// </summary>
        public static readonly BindableProperty ListNameProperty = BindableProperty.Create(nameof(ListName), typeof(string), typeof(NavigatorBreadcrumbs), null,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as NavigatorBreadcrumbs).SecondSlashLabel.IsVisible = newValue != null;
            });

        /// <summary>
        /// SecondSlashLabel visibility follows this value, but the ListId callback writes the same
        /// flag, so whichever of the two changed last decides.
        /// </summary>
        public string ListName {
            get => (string) GetValue(ListNameProperty);
            set => SetValue(ListNameProperty, value);
        }

        /// <summary>
        /// <see cref="ListIdProperty"/>
        /// </summary>
        public static readonly BindableProperty ListIdProperty = BindableProperty.Create(nameof(ListId), typeof(string), typeof(NavigatorBreadcrumbs), null,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => {
                (bindable as NavigatorBreadcrumbs).SecondSlashLabel.IsVisible = newValue != null;
            });

        public string ListId {
            get => (string) GetValue(ListIdProperty);
            set => SetValue(ListIdProperty, value);
        }

        /// <summary>
        /// <see cref="LogoTappedCommandProperty"/>
        /// </summary>
        public static readonly BindableProperty LogoTappedCommandProperty = BindableProperty.Create(nameof(LogoTappedCommand), typeof(ICommand), typeof(NavigatorBreadcrumbs));

        public ICommand LogoTappedCommand {
            get => (ICommand) GetValue(LogoTappedCommandProperty);
            set => SetValue(LogoTappedCommandProperty, value);
        }

        /// <summary>
        /// <see cref="ListNameTappedCommandProperty"/>
        /// </summary>
        public static readonly BindableProperty ListNameTappedCommandProperty = BindableProperty.Create(nameof(ListNameTappedCommand), typeof(ICommand), typeof(NavigatorBreadcrumbs));

        public ICommand ListNameTappedCommand {
            get => (ICommand) GetValue(ListNameTappedCommandProperty);
            set => SetValue(ListNameTappedCommandProperty, value);
        }
        /// <summary>
        /// <see cref="WorkspaceNameTappedCommandProperty"/>
        /// </summary>
        public static readonly BindableProperty WorkspaceNameTappedCommandProperty = BindableProperty.Create(nameof(WorkspaceNameTappedCommand), typeof(ICommand), typeof(NavigatorBreadcrumbs));

        public ICommand WorkspaceNameTappedCommand {
            get => (ICommand) GetValue(WorkspaceNameTappedCommandProperty);
            set => SetValue(WorkspaceNameTappedCommandProperty, value);
        }

        #endregion

        /// <summary>
        /// Both separators start hidden, so they only appear once a callback receives a non-null
        /// workspace, list name or list id.
        /// </summary>
        public NavigatorBreadcrumbs()
        {
            InitializeComponent();
            FirstSlashLabel.IsVisible = SecondSlashLabel.IsVisible = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Each Contains check stops the class from being added twice when the binding context
            // changes repeatedly. Nothing here removes the class, so a label stays dimmed after
            // later context changes.
            const string dimmedStyle = "is-dimmed";
            // Any binding context that is not a NavigationListsViewModel leaves the label styles
            // as they are.
            if (BindingContext is NavigationListsViewModel viewModel)
            {
                if (!viewModel.IsWelcomePageEnabled && !LogoLabel.StyleClass.Contains(dimmedStyle))
                {
                    LogoLabel.StyleClass.Add(dimmedStyle);
                }

                // When the workspace cover page is disabled, both the workspace label and its
                // separator are dimmed, so the separator matches its label.
                if (!viewModel.IsWorkspaceCoverPageEnabled)
                {
                    if (!WorkspaceLabel.StyleClass.Contains(dimmedStyle)) WorkspaceLabel.StyleClass.Add(dimmedStyle);
                    if (!FirstSlashLabel.StyleClass.Contains(dimmedStyle)) FirstSlashLabel.StyleClass.Add(dimmedStyle);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the sender is a FlexLayout, because the width arithmetic below
        /// depends on the layout's width and padding.
        /// </summary>
        private void OnFlexLayoutSizeChanged(object sender, EventArgs e)
        {
            if (sender is FlexLayout flexLayout)
            {
                WorkspaceLabel.ResetWidthRequest();
                var maximumSize = WorkspaceLabel.GetMaximumSize().Width;

                // The width is only constrained when logo, first slash with margins and the
                // workspace's maximum width together exceed half the layout. Otherwise the label
                // keeps the width it had just after the reset.
                if (IsGreaterThanHalfTheParent(maximumSize, flexLayout))
                {
                    var maximumSizeCandidate = maximumSize;
                    // Example: with a layout 400 wide, logo 40, slash 10 with margins 4 and 4, and
                    // padding 8 and 8, the result is 200 - 40 - 18 - 16 = 126.
                    var updatedWorkspaceLabelWidth = CalculateWidthUntilHalfOfParent(flexLayout);
                    var emptySpaceAtTheEnd = GetEmptySpaceAtTheEnd(flexLayout, updatedWorkspaceLabelWidth);
                    WorkspaceLabel.WidthRequest = updatedWorkspaceLabelWidth;
                    
                    // Example: with a maximum width of 180, a clamped width of 126 and an end gap
                    // of 30, 180 ≥ 156 holds, so the width becomes 126 + 30 - 4 = 152. If the
                    // maximum width were 150, it would fit and be used as is.
                    if ((maximumSizeCandidate) >= updatedWorkspaceLabelWidth + emptySpaceAtTheEnd)
                    {
                        WorkspaceLabel.WidthRequest += (emptySpaceAtTheEnd) - (FirstSlashLabel.Margin.Left);
                    }
                    else
                    {
                        WorkspaceLabel.WidthRequest = maximumSizeCandidate;
                    }
                }
            }
        }

        /// <summary>
        /// Layout padding is left out of this comparison, unlike in
        /// CalculateWidthUntilHalfOfParent, so the two measures can differ by the horizontal
        /// padding.
        /// </summary>
        private bool IsGreaterThanHalfTheParent(double childWidth, Layout parent)
        {
            return LogoLabel.Width +
                   FirstSlashLabel.Width + FirstSlashLabel.Margin.Left + FirstSlashLabel.Margin.Right +
                   childWidth >
                   parent.Width / 2;
        }

        private double CalculateWidthUntilHalfOfParent(Layout parent)
        {
            return parent.Width / 2 -
                   LogoLabel.Width -
                   FirstSlashLabel.Width - FirstSlashLabel.Margin.Left - FirstSlashLabel.Margin.Right -
                   parent.Padding.Left - parent.Padding.Right;
        }

        /// <summary>
        /// Returns 0 when the list label's maximum width, together with the logo and first slash,
        /// exceeds half the layout. Otherwise it returns the full width minus the padding, every
        /// label, the separators with their margins and the clamped workspace width, and
        /// parent.Padding.Left is subtracted a second time at the end.
        /// </summary>
        private double GetEmptySpaceAtTheEnd(Layout parent, double updatedWorkspaceLabelWidth)
        {
            var maximumSizeOfLayout = ListLabel.GetMaximumSize().Width;

            return IsGreaterThanHalfTheParent(maximumSizeOfLayout, parent)
                ? 0
                : parent.Width -
                  parent.Padding.Left - parent.Padding.Right -
                  LogoLabel.Width -
                  FirstSlashLabel.Width - FirstSlashLabel.Margin.Left - FirstSlashLabel.Margin.Right -
                  updatedWorkspaceLabelWidth -
                  SecondSlashLabel.Width - SecondSlashLabel.Margin.Left - SecondSlashLabel.Margin.Right -
                  maximumSizeOfLayout - parent.Padding.Left;
        }
    }
}
