/*
 * Hosts an HTML/JavaScript image-annotation editor inside a HybridWebView and connects it to
 * bindable properties, commands and native buttons. Calls into the page go through CallWebView: on
 * UWP it assigns the script to HybridWebView.Message, and elsewhere it runs the script with
 * EvaluateJavaScriptAsync. Calls from the page arrive through the actions registered by name in
 * the constructor, which toggle the control grid, the undo button and the saving indicator, reset
 * the marker to the default one, and deliver the saved image path. Marker and color button taps
 * flip IsSelected on the old and new buttons and then send selectMarker or selectColor to the
 * page. The image is pushed to the page whenever ImagePath changes and, on platforms other than
 * UWP, again after each navigation.
 */
using Xamarin.Forms.Xaml;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Trace.Model;
using Trace.Utilities.Constants;
using Xamarin.Forms;

namespace Trace.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnotationView
    {
        /// <summary>
        /// On UWP, UndoButton_OnClicked sends this marker type back to the page. OnParentSet and
        /// ChangeSelectedMarkerButton keep it equal to SelectedMarkerButton.Type.
        /// </summary>
        private string _selectedMarkerType;

        #region Bindable Property Declaration
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create("FontFamily", typeof(string), typeof(AnnotationView), defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Only OnParentSet reads this value, to set the Text of the pencil marker button. A change
        /// made after that does not update the button.
        /// </summary>
        public static readonly BindableProperty PencilMarkerIconProperty =
            BindableProperty.Create("PencilIconMarker", typeof(string), typeof(AnnotationView),
                "\uE923", BindingMode.TwoWay);

        public static readonly BindableProperty HighlightMarkerIconProperty =
            BindableProperty.Create("HighlightIconMarker", typeof(string), typeof(AnnotationView),
                "\uE91D", BindingMode.TwoWay);

        public static readonly BindableProperty TextMarkerIconProperty =
            BindableProperty.Create("TextMarkerIcon", typeof(string), typeof(AnnotationView),
                "\uE92E", BindingMode.TwoWay);

        public static readonly BindableProperty DefaultMarkerIconProperty =
            BindableProperty.Create("DefaultMarkerIcon", typeof(string), typeof(AnnotationView),
                "\uE926", BindingMode.TwoWay);

        public static readonly BindableProperty CancelIconProperty =
            BindableProperty.Create("CancelIcon", typeof(string), typeof(AnnotationView),
                "\uE917", BindingMode.TwoWay);

        public static readonly BindableProperty SaveIconProperty =
            BindableProperty.Create("SaveIcon", typeof(string), typeof(AnnotationView),
                "\uE91A", BindingMode.TwoWay);

        /// <summary>
        /// The callback fires when the value changes, including when
        /// UpdateImagePathAndInvokeSaveCommand stores the saved path. The file size is read at that
        /// moment, so ImageFileSizeInBytes must already hold the right value or the page receives
        /// the old size (0 by default).
        /// </summary>
        public static readonly BindableProperty ImagePathProperty =
            BindableProperty.Create("ImagePath", typeof(string), typeof(AnnotationView),
                default(string), BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (bindable is AnnotationView annotationView)
                    {
                        // The result of CallWebView is not awaited. Backslashes are escaped before
                        // quotes, so a path like C:\a'b becomes 'C:\\a\'b'. A null path is
                        // interpolated as an empty string.
                        annotationView.CallWebView($"setImageSrc('{EscapeForJavaScript(newValue?.ToString())}', {annotationView.ImageFileSizeInBytes})");
                    }
                });

        /// <summary>
        /// UpdateImagePathAndInvokeSaveCommand executes this command without a null check, so it
        /// must be bound before the page reports a saved image.
        /// </summary>
        public static readonly BindableProperty SaveAnnotatedImageCommandProperty =
            BindableProperty.Create("SaveAnnotatedImageCommand", typeof(ICommand), typeof(AnnotationView),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CancelAnnotationCommandProperty =
            BindableProperty.Create("CancelAnnotationCommand", typeof(ICommand), typeof(AnnotationView),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ImageFileSizeInBytesProperty =
            BindableProperty.Create("ImageFileSizeInBytes", typeof(long), typeof(AnnotationView),
                defaultBindingMode: BindingMode.TwoWay);
        #endregion

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public string PencilIconMarker
        {
            get => (string)GetValue(PencilMarkerIconProperty);
            set => SetValue(PencilMarkerIconProperty, value);
        }

        public string HighlightIconMarker
        {
            get => (string)GetValue(HighlightMarkerIconProperty);
            set => SetValue(HighlightMarkerIconProperty, value);
        }

        public string TextMarkerIcon
        {
            get => (string)GetValue(TextMarkerIconProperty);
            set => SetValue(TextMarkerIconProperty, value);
        }

        public string DefaultMarkerIcon
        {
            get => (string)GetValue(DefaultMarkerIconProperty);
            set => SetValue(DefaultMarkerIconProperty, value);
        }

        public string CancelIcon
        {
            get => (string)GetValue(CancelIconProperty);
            set => SetValue(CancelIconProperty, value);
        }

        public string SaveIcon
        {
            get => (string)GetValue(SaveIconProperty);
            set => SetValue(SaveIconProperty, value);
        }

        public string ImagePath
        {
            get => (string)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        public ICommand SaveAnnotatedImageCommand
        {
            get => (ICommand)GetValue(SaveAnnotatedImageCommandProperty);
            set => SetValue(SaveAnnotatedImageCommandProperty, value);
        }

        public ICommand CancelAnnotationCommand
        {
            get => (ICommand)GetValue(CancelAnnotationCommandProperty);
            set => SetValue(CancelAnnotationCommandProperty, value);
        }

        public long ImageFileSizeInBytes
        {
            get => (long)GetValue(ImageFileSizeInBytesProperty);
            set => SetValue(ImageFileSizeInBytesProperty, value);
        }

        /// <summary>
        /// Set by the ToggleGridButtonsVisibility action from the page.
        /// </summary>
        public bool GridVisible
        {
            get => _gridVisible;
            set
            {
                _gridVisible = value;
                OnPropertyChanged(nameof(GridVisible));
            }
        }

        /// <summary>
        /// Set by the CallToggleUndoVisibility action from the page.
        /// </summary>
        public bool UndoVisible
        {
            get => _undoVisible;
            set
            {
                _undoVisible = value;
                OnPropertyChanged(nameof(UndoVisible));
            }
        }

        private bool _gridVisible;

        private bool _undoVisible;

        /// <summary>
        /// The change methods flip IsSelected on the button held here before replacing it, which
        /// keeps only one color button marked as selected.
        /// </summary>
        public ButtonModel SelectedColorButton
        {
            get => _selectedColorButton;
            set
            {
                _selectedColorButton = value;
                OnPropertyChanged(nameof(SelectedColorButton));
            }
        }

        public ButtonModel SelectedMarkerButton
        {
            get => _selectedMarkerButton;
            set
            {
                _selectedMarkerButton = value;
                OnPropertyChanged(nameof(SelectedMarkerButton));
            }
        }

        private ButtonModel _selectedColorButton;

        private ButtonModel _selectedMarkerButton;

        public ObservableCollection<ButtonModel> MarkerButtons
        {
            get => _markerButtons;
            set
            {
                _markerButtons = value;
                OnPropertyChanged(nameof(MarkerButtons));
            }
        }

        public ObservableCollection<ButtonModel> ColorButtons
        {
            get => _colorButtons;
            set
            {
                _colorButtons = value;
                OnPropertyChanged(nameof(ColorButtons));
            }
        }

        private ObservableCollection<ButtonModel> _markerButtons;

        private ObservableCollection<ButtonModel> _colorButtons;

        public ICommand MarkerButtonTappedCommand { get; set; }

        public ICommand ColorButtonTappedCommand { get; set; }

        public AnnotationView()
        {
            // These are plain auto-properties with no change notification. Assigning them before
            // InitializeComponent means they are already set when the XAML bindings first read
            // them.
            MarkerButtonTappedCommand = new Command<ButtonModel>(ChangeSelectedMarkerButton);
            ColorButtonTappedCommand = new Command<ButtonModel>(ChangeSelectedColorButton);

            InitializeComponent();
            SelectedMarkerButton = null;
            SelectedColorButton = null;
            GridVisible = true;

            // Azure starts marked as selected, and the next line makes it SelectedColorButton, so
            // the first tap on another color clears it. No selectColor call is sent for this
            // starting color.
            ColorButtons = new ObservableCollection<ButtonModel>
            {
                new ButtonModel(Color.Azure){IsSelected = true},
                new ButtonModel(Color.Goldenrod),
                new ButtonModel(Color.IndianRed),
                new ButtonModel(Color.SeaGreen),
                new ButtonModel(Color.CornflowerBlue)
            };

            SelectedColorButton = ColorButtons.FirstOrDefault();

            // UWP has no Navigated handler. There the image reaches the page only through the
            // ImagePath change callback.
            if (Device.RuntimePlatform != Device.UWP)
            {
                HybridWebView.Navigated += HybridWebViewOnNavigated;
            }

            // The page script calls each handler by the name registered here and passes it a
            // single string argument.
            HybridWebView.RegisterAction("ToggleGridButtonsVisibility", UiControlsAreVisible);
            HybridWebView.RegisterAction("SelectDefaultButton", SelectDefaultButton);
            HybridWebView.RegisterAction("CallToggleUndoVisibility", ToggleUndoVisibility);
            HybridWebView.RegisterAction("ShowSavingIndicator", ShowSavingIndicator);
            HybridWebView.RegisterAction("GetAnnotatedImagePath", UpdateImagePathAndInvokeSaveCommand);
        }

        /// <summary>
        /// On UWP the script is queued through Message and an empty string is returned at once. A
        /// semicolon is appended unless semicolonFlag is false, which the Save and Close calls use.
        /// On other platforms the method returns the script's result.
        /// </summary>
        public async Task<string> CallWebView(string evaluationString, bool semicolonFlag = true)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                evaluationString = semicolonFlag ? evaluationString + ";" : evaluationString;
                HybridWebView.Message = evaluationString;
                return string.Empty;
            }

            return await HybridWebView.EvaluateJavaScriptAsync(evaluationString);
        }

        /// <summary>
        /// Returns null for null input. Backslashes are doubled first, so the backslashes added for
        /// quotes are not escaped a second time.
        /// </summary>
        private static string EscapeForJavaScript(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// The page sends "true" or "false". bool.TryParse ignores case, and any other string
        /// leaves UndoVisible unchanged.
        /// </summary>
        private void ToggleUndoVisibility(string touchEvent)
        {
            if (bool.TryParse(touchEvent, out var visible))
            {
                UndoVisible = visible;
            }
        }

        /// <summary>
        /// Runs on the main thread so the indicator control is changed on the UI thread, whatever
        /// thread the page callback arrives on.
        /// </summary>
        private void ShowSavingIndicator(string e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SavingIndicator.IsVisible = true;
            });
        }

        /// <summary>
        /// The marker buttons are built here rather than in the constructor, so their texts use the
        /// icon values assigned by this point. Each time the parent is set the buttons are rebuilt
        /// and the pencil is selected again, but no selectMarker call is sent to the page.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            MarkerButtons = new ObservableCollection<ButtonModel>
            {
                new ButtonModel { Text = DefaultMarkerIcon, Type = "DefaultMarker"},
                new ButtonModel { Text = PencilIconMarker, Type = "PencilMarker", IsSelected = true},
                new ButtonModel { Text = HighlightIconMarker, Type = "HighlightMarker"},
                new ButtonModel { Text = TextMarkerIcon, Type = "TextMarker" }
            };

            // _selectedMarkerType follows the initially selected pencil, so a UWP undo before any
            // tap re-selects it.
            SelectedMarkerButton = MarkerButtons[1];
            _selectedMarkerType = SelectedMarkerButton.Type;
        }

        /// <summary>
        /// The argument is ignored. Index 0 is the default marker, and if that button is already
        /// selected, ChangeSelectedMarkerButton returns without calling the page.
        /// </summary>
        private void SelectDefaultButton(string info)
        {
            var defaultMarkerButton = MarkerButtons[0];
            ChangeSelectedMarkerButton(defaultMarkerButton);
        }

        /// <summary>
        /// Only the exact strings "showui" and "hideui" change GridVisible, and any other value is
        /// ignored.
        /// </summary>
        private void UiControlsAreVisible(string touchEvent)
        {
            if (touchEvent.Equals("showui"))
            {
                GridVisible = true;
            }
            else if (touchEvent.Equals("hideui"))
            {
                GridVisible = false;
            }
        }

        /// <summary>
        /// Tapping the current button does nothing. Otherwise the old and new IsSelected flags are
        /// flipped. For example, with the pencil selected, tapping the highlight sets pencil false
        /// and highlight true, stores "HighlightMarker" and sends selectMarker('HighlightMarker').
        /// </summary>
        private void ChangeSelectedMarkerButton(ButtonModel button)
        {
            if (button.Equals(SelectedMarkerButton))
            {
                return;
            }

            if (SelectedMarkerButton != null)
            {
                SelectedMarkerButton.IsSelected = !SelectedMarkerButton.IsSelected;
            }

            button.IsSelected = !button.IsSelected;
            SelectedMarkerButton = button;
            _selectedMarkerType = SelectedMarkerButton.Type;
            SelectMarker(SelectedMarkerButton.Type);
        }

        /// <summary>
        /// Follows the same pattern as the marker method, but sends the color of the new button to
        /// the page through SelectColor.
        /// </summary>
        private void ChangeSelectedColorButton(ButtonModel button)
        {
            if (button.Equals(SelectedColorButton))
            {
                return;
            }

            if (SelectedColorButton != null)
            {
                SelectedColorButton.IsSelected = !SelectedColorButton.IsSelected;
            }

            button.IsSelected = !button.IsSelected;
            SelectedColorButton = button;
            SelectColor(SelectedColorButton);
        }

        /// <summary>
        /// On UWP the undo script is set on Message, and then the current marker is sent again
        /// through SelectMarker. On other platforms the undo script is evaluated without awaiting
        /// it.
        /// </summary>
        private void UndoButton_OnClicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                HybridWebView.Message = JavaScriptFunctions.Undo;
                SelectMarker(_selectedMarkerType);
            }
            else
            {
                HybridWebView.EvaluateJavaScriptAsync(JavaScriptFunctions.Undo);
            }
        }

        private void SelectMarker(string markerName)
        {
            CallWebView($"selectMarker('{markerName}')");
        }

        /// <summary>
        /// After the user confirms, the Save script is sent without a trailing semicolon. The saved
        /// path comes back later through the GetAnnotatedImagePath action.
        /// </summary>
        private async void SaveButton_OnClicked(object sender, EventArgs e)
        {
            var saveResult =
                await Application.Current.MainPage.DisplayAlert("Save Alert",
                    "Would you like to save this image?", "Yes", "No");

            if (saveResult)
            {
                await CallWebView(JavaScriptFunctions.Save, false);
            }
        }

        /// <summary>
        /// Storing the path fires the ImagePath callback, which sends setImageSrc when the path
        /// differs, and then the save command runs. Only on UWP does this view pop itself off the
        /// navigation stack.
        /// </summary>
        private void UpdateImagePathAndInvokeSaveCommand(string annotatedImagePath)
        {
            ImagePath = annotatedImagePath;
            SaveAnnotatedImageCommand.Execute(null);
            if (Device.RuntimePlatform == Device.UWP)
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// After the user confirms, the page is sent Close first, then the optional cancel command
        /// runs, and on UWP the view pops itself.
        /// </summary>
        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            var cancelResult =
                await Application.Current.MainPage.DisplayAlert("Cancel Alert",
                    "Would you like to discard all changes to this image?", "Yes", "No");

            if (!cancelResult)
            {
                return;
            }

            await CallWebView(JavaScriptFunctions.Close, false);
            CancelAnnotationCommand?.Execute(null);
            if (Device.RuntimePlatform == Device.UWP)
            {
                Navigation.PopAsync();
            }
        }

        private void SelectColor(ButtonModel buttonModel)
        {
            // ToHex gives #AARRGGBB. Removing the two characters after '#' drops the alpha, so
            // #FF2E8B57 becomes #2E8B57.
            var color = buttonModel.Color.ToHex().Remove(1, 2);
            CallWebView($"selectColor('{color}')");
        }

        /// <summary>
        /// Re-sends the image after each page load so a freshly loaded page shows it. A blank or
        /// whitespace path is skipped.
        /// </summary>
        private void HybridWebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ImagePath))
            {
                CallWebView($"setImageSrc('{EscapeForJavaScript(ImagePath)}', {ImageFileSizeInBytes})");
            }
        }
    }
}
