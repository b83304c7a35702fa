/*
 * Search-filter control that adjusts its entry's placeholder, its frame background and its clear
 * button to the enabled state, focus and typing. The constructor hooks the entry's events, and
 * both text changes and IsEnabled changes run UpdateVisualStates. Focus handlers and
 * UpdateVisualStates share _isFocused and _originalFrameColor, so the frame's background can be
 * cleared while focused or disabled and restored afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using Prism;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.Filters
{
  [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
  public partial class SimpleFilterV2
  {
    public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(SimpleFilterV2), string.Empty, BindingMode.TwoWay);
    /// <summary>
    /// Read by UpdateVisualStates so that an update during focus keeps the frame transparent
    /// instead of restoring the saved color.
    /// </summary>
    private bool _isFocused = false;
    /// <summary>
    /// Background to restore on the frame; its starting White is treated by UpdateVisualStates as a
    /// value to re-read from the frame.
    /// </summary>
    private Color _originalFrameColor = Color.White;

    public SimpleFilterV2()
    {
      InitializeComponent();
      SearchEntry.TextChanged += OnTextChanged;
      SearchEntry.Focused += OnSearchEntryFocused;
      SearchEntry.Unfocused += OnSearchEntryUnfocused;
    }

    public string SearchText
    {
      get => (string)GetValue(SearchTextProperty);
      set => SetValue(SearchTextProperty, value);
    }

    public Color SearchFrameColor
    {
      get => (Color)GetValue(SearchFrameColorProperty);
      set => SetValue(SearchFrameColorProperty, value);
    }
    public static readonly BindableProperty SearchFrameColorProperty = BindableProperty.Create(nameof(SearchFrameColor), typeof(Color),
      typeof(SimpleFilterV2), Color.White, BindingMode.OneWay);

    public Color SearchTextColor
    {
      get => (Color)GetValue(SearchTextColorProperty);
      set => SetValue(SearchTextColorProperty, value);
    }
    public static readonly BindableProperty SearchTextColorProperty = BindableProperty.Create(nameof(SearchTextColor), typeof(Color),
      typeof(SimpleFilterV2), Color.Black, BindingMode.OneWay);

    public string PlaceholderText
    {
      get => (string) GetValue(PlaceholderTextProperty);
      set => SetValue(PlaceholderTextProperty, value);
    }
    public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string),
      typeof(SimpleFilterV2), LocalizationResources.AppResources.SearchItemsRemote, BindingMode.OneWay);
      
    public Color PlaceholderTextColor
    {
      get => (Color)GetValue(PlaceholderTextColorProperty);
      set => SetValue(PlaceholderTextColorProperty, value);
    }
    /// <summary>
    /// The default is looked up once, when this static field is initialized, so the application and
    /// its ShadesOfGray4 resource must exist before the type is first used.
    /// </summary>
    public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color),
      typeof(SimpleFilterV2), PrismApplicationBase.Current.Resources["ShadesOfGray4"], BindingMode.OneWay);

    public Color ClearTextButtonColor
    {
      get => (Color)GetValue(ClearTextButtonColorProperty);
      set => SetValue(ClearTextButtonColorProperty, value);
    }
    public static readonly BindableProperty ClearTextButtonColorProperty = BindableProperty.Create(nameof(ClearTextButtonColor), typeof(Color),
      typeof(SimpleFilterV2), Color.Black, BindingMode.OneWay);

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Refreshes visuals before the base method raises the change notification.
      if (propertyName == nameof(IsEnabled))
      {
        UpdateVisualStates();
      }

      base.OnPropertyChanged(propertyName);
    }

    private void OnSearchEntryFocused(object sender, FocusEventArgs e)
    {
      _isFocused = true;
      // Saves the background before clearing it so OnSearchEntryUnfocused can put it back, e.g.
      // Gray is saved, the frame turns Transparent, then Gray returns on unfocus.
      _originalFrameColor = SearchEntryFrame.BackgroundColor;
      SearchEntryFrame.BackgroundColor = Color.Transparent;
    }

    private void OnSearchEntryUnfocused(object sender, FocusEventArgs e)
    {
      _isFocused = false;
      SearchEntryFrame.BackgroundColor = _originalFrameColor;
    }

    private void OnTextChanged(object newValue, TextChangedEventArgs e)
    {
      UpdateVisualStates();
    }

    private void ClearSearchFieldButton_Clicked(object sender, EventArgs e)
    {
      // Setting the text raises TextChanged, which re-runs UpdateVisualStates.
      SearchEntry.Text = string.Empty;
    }

    private void UpdateVisualStates()
    {
      // A disabled control shows no placeholder.
      SearchEntry.Placeholder = IsEnabled ? PlaceholderText : string.Empty;
      // Color.White is also the field's initial value and the SearchFrameColor default, so a white
      // frame is re-read from the frame on every unfocused update.
      if (_originalFrameColor == Color.White && !_isFocused)
      {
        _originalFrameColor = SearchEntryFrame.BackgroundColor;
      }

      // Enabled and unfocused gives the saved color; disabled or focused gives Transparent.
      SearchEntryFrame.BackgroundColor = IsEnabled && !_isFocused ? _originalFrameColor : Color.Transparent;
      // Depends on SearchText, not on the entry's text directly: SearchText "a" while enabled
      // shows the button, while null or empty hides it.
      ClearSearchFieldButton.IsVisible = IsEnabled && !string.IsNullOrEmpty(SearchText);
    }
  }
}
