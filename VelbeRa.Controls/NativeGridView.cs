/*
 * Holds the bindable state and commands for a list grid with a search header, and turns header
 * actions into events and commands. Each public handler method raises its event first, then runs
 * the matching bound command with a null parameter. SearchText, IsSpinnerVisible, ChangedItemIndex
 * and SearchFieldFocusRequested bind two-way, so values written on the control side flow back to
 * the binding source. Reset and scan results reach the view model only through SearchText.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>
    /// The list-page grid, drawn natively by the Android renderer: items in columns under a
    /// search header (search text, scan, reset and filter buttons, "create child item" row).
    /// </summary>
    public class NativeGridView : ExtendedFlowListView
    {
        /// <summary>
        /// Two-way, so text typed in the field and the values written by OnResetClickInvoke and
        /// SetScanResult reach the bound view-model property.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty = Create<string>(nameof(SearchText), null, BindingMode.TwoWay);
        public static readonly BindableProperty SearchPlaceHolderProperty = Create<string>(nameof(SearchPlaceHolder), null);
        /// <summary>
        /// Defaults to true, so the search header shows unless a binding turns it off.
        /// </summary>
        public static readonly BindableProperty HasSearchFieldProperty = Create(nameof(HasSearchField), true);
        /// <summary>
        /// Two-way, so a value changed on the control side is pushed back to the source.
        /// </summary>
        public static readonly BindableProperty IsSpinnerVisibleProperty = Create(nameof(IsSpinnerVisible), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsFilterSetProperty = Create(nameof(IsFilterSet), false);
        /// <summary>
        /// Defaults to -1, the "no item" value. Two-way, so a value written on the control side
        /// flows back to the binding.
        /// </summary>
        public static readonly BindableProperty ChangedItemIndexProperty = Create(nameof(ChangedItemIndex), -1, BindingMode.TwoWay);
        /// <summary>
        /// Two-way flag; a change made on the control side flows back to the bound property.
        /// </summary>
        public static readonly BindableProperty SearchFieldFocusRequestedProperty = Create(nameof(SearchFieldFocusRequested), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsAdvancedListFilteringEnabledProperty = Create(nameof(IsAdvancedListFilteringEnabled), false);
        public static readonly BindableProperty IsCreateNewChildItemLayoutVisibleProperty = Create(nameof(IsCreateNewChildItemLayoutVisible), false);
        public static readonly BindableProperty IsCreateNewChildItemButtonVisibleProperty = Create(nameof(IsCreateNewChildItemButtonVisible), false);
        /// <summary>
        /// The command defaults to null; every caller uses ?., so an unbound command simply does
        /// nothing.
        /// </summary>
        public static readonly BindableProperty NavigateToCreateChildItemCommandProperty = Create<ICommand>(nameof(NavigateToCreateChildItemCommand), null);
        public static readonly BindableProperty ScanCommandProperty = Create<ICommand>(nameof(ScanCommand), null);
        public static readonly BindableProperty FilterCommandProperty = Create<ICommand>(nameof(FilterCommand), null);
        /// <summary>
        /// Holds the command that runs with the search text.
        /// </summary>
        public static readonly BindableProperty FilteringCommandProperty = Create<ICommand>(nameof(FilteringCommand), null);
        public static readonly BindableProperty TabNameProperty = Create<string>(nameof(TabName), null);

        /// <summary>The scan button was pressed (sender: the native search field).</summary>
        public event EventHandler ScanClicked;

        /// <summary>The reset button cleared the search.</summary>
        public event EventHandler ResetClicked;

        /// <summary>The filter button was pressed.</summary>
        public event EventHandler FilterClicked;

        /// <summary>A scan finished and its code is in SearchText; the renderer then hides the keyboard.</summary>
        public event EventHandler ScanIsDone;

        public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }
        public string SearchPlaceHolder { get => (string)GetValue(SearchPlaceHolderProperty); set => SetValue(SearchPlaceHolderProperty, value); }
        public bool HasSearchField { get => (bool)GetValue(HasSearchFieldProperty); set => SetValue(HasSearchFieldProperty, value); }
        public bool IsSpinnerVisible { get => (bool)GetValue(IsSpinnerVisibleProperty); set => SetValue(IsSpinnerVisibleProperty, value); }
        public bool IsFilterSet { get => (bool)GetValue(IsFilterSetProperty); set => SetValue(IsFilterSetProperty, value); }
        /// <summary>Index of one item whose cell must be redrawn; -1 when none.</summary>
        public int ChangedItemIndex { get => (int)GetValue(ChangedItemIndexProperty); set => SetValue(ChangedItemIndexProperty, value); }
        public bool SearchFieldFocusRequested { get => (bool)GetValue(SearchFieldFocusRequestedProperty); set => SetValue(SearchFieldFocusRequestedProperty, value); }
        public bool IsAdvancedListFilteringEnabled { get => (bool)GetValue(IsAdvancedListFilteringEnabledProperty); set => SetValue(IsAdvancedListFilteringEnabledProperty, value); }
        public bool IsCreateNewChildItemLayoutVisible { get => (bool)GetValue(IsCreateNewChildItemLayoutVisibleProperty); set => SetValue(IsCreateNewChildItemLayoutVisibleProperty, value); }
        public bool IsCreateNewChildItemButtonVisible { get => (bool)GetValue(IsCreateNewChildItemButtonVisibleProperty); set => SetValue(IsCreateNewChildItemButtonVisibleProperty, value); }
        public ICommand NavigateToCreateChildItemCommand { get => (ICommand)GetValue(NavigateToCreateChildItemCommandProperty); set => SetValue(NavigateToCreateChildItemCommandProperty, value); }
        public ICommand ScanCommand { get => (ICommand)GetValue(ScanCommandProperty); set => SetValue(ScanCommandProperty, value); }
        public ICommand FilterCommand { get => (ICommand)GetValue(FilterCommandProperty); set => SetValue(FilterCommandProperty, value); }
        /// <summary>Runs with the search text once typing pauses.</summary>
        public ICommand FilteringCommand { get => (ICommand)GetValue(FilteringCommandProperty); set => SetValue(FilteringCommandProperty, value); }
        public string TabName { get => (string)GetValue(TabNameProperty); set => SetValue(TabNameProperty, value); }

        /// <summary>
        /// Subscribers run before the command. The command always gets a null parameter, and
        /// CanExecute is not consulted before Execute.
        /// </summary>
        public void OnScanClickInvoke(object sender, EventArgs e)
        {
            ScanClicked?.Invoke(sender, e);
            // A null parameter is passed, so ScanCommand cannot rely on a CommandParameter.
            ScanCommand?.Execute(null);
        }

        public void OnResetClickInvoke(object sender, EventArgs e)
        {
            // The search is cleared before the event, so ResetClicked handlers already see an
            // empty SearchText. Through the two-way binding, the source also receives the empty
            // string.
            SearchText = string.Empty;
            ResetClicked?.Invoke(sender, e);
        }

        public void OnFilterButtonClicked(object sender, EventArgs e)
        {
            // Same order as scan: the event first, then FilterCommand with a null parameter and no
            // CanExecute check.
            FilterClicked?.Invoke(sender, e);
            FilterCommand?.Execute(null);
        }

        /// <summary>Puts a scanned code into the search and tells the renderer the scan is over.</summary>
        public void SetScanResult(string code)
        {
            // The code is stored first, so ScanIsDone subscribers can read it from SearchText.
            // Unlike the other events, the sender here is this control rather than the forwarded
            // sender.
            SearchText = code;
            ScanIsDone?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every property here is owned by NativeGridView and defaults to OneWay. T is inferred
        /// from the default where possible; for example, Create(nameof(HasSearchField), true) makes
        /// a bool property. String and ICommand properties name T explicitly, because a null
        /// default carries no type.
        /// </summary>
        private static BindableProperty Create<T>(string name, T defaultValue, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(NativeGridView), defaultValue, mode);
    }
}
