/*
 * A popup header control that exposes a title, superscript text, an action icon, the icon's
 * visibility and an action command as bindable properties that pages can set or bind. Each CLR
 * property only wraps GetValue and SetValue on its static BindableProperty, and the constructor
 * builds the visual tree from the compiled XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Headers {
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class PopupHeaderView : ContentView {
		/// <summary>
		/// Every property is registered as TwoWay, so a value changed in the view is also written
		/// back to the bound source; the strings and the command default to null.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create( nameof( Title ), typeof( string ), typeof( PopupHeaderView ), null, BindingMode.TwoWay );
		public static readonly BindableProperty TitleSuperscriptTextProperty = BindableProperty.Create( nameof( TitleSuperscriptText ), typeof( string ), typeof( PopupHeaderView ), null, BindingMode.TwoWay );
		public static readonly BindableProperty HeaderActionIconProperty = BindableProperty.Create( nameof( HeaderActionIcon ), typeof( string ), typeof( PopupHeaderView ), null, BindingMode.TwoWay );
		/// <summary>
		/// Defaults to true, so the icon shows until set otherwise; the getter's bool cast relies
		/// on this non-null default.
		/// </summary>
		public static readonly BindableProperty HeaderActionIconIsVisibleProperty = BindableProperty.Create( nameof( HeaderActionIconIsVisible ), typeof( bool ), typeof( PopupHeaderView ), true, BindingMode.TwoWay );
		public static readonly BindableProperty HeaderActionCommandProperty = BindableProperty.Create( nameof( HeaderActionCommand ), typeof( ICommand ), typeof( PopupHeaderView ), null, BindingMode.TwoWay );
		
		public string TitleSuperscriptText {
			get => (string) GetValue( TitleSuperscriptTextProperty );
			set => SetValue( TitleSuperscriptTextProperty, value );
		}
		
		public string Title {
			get => (string) GetValue( TitleProperty );
			set => SetValue( TitleProperty, value );
		}
		
		public string HeaderActionIcon {
			get => (string) GetValue( HeaderActionIconProperty );
			set => SetValue( HeaderActionIconProperty, value );
		}
		
		public bool HeaderActionIconIsVisible {
			get => (bool) GetValue( HeaderActionIconIsVisibleProperty );
			set => SetValue( HeaderActionIconIsVisibleProperty, value );
		}
		
		public ICommand HeaderActionCommand {
			get => ( ICommand ) GetValue( HeaderActionCommandProperty );
			set => SetValue( HeaderActionCommandProperty, value );
		}
		
		public PopupHeaderView() {
			InitializeComponent();
		}
	}
}
