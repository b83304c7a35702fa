/*
 * Builds the app's main page, whose content is an AnnotationView.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Trace;
using Trace.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Trace
{
	[XamlFilePath("MainPage.xaml")]
	public class MainPage : ContentPage
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] Xamarin.Forms.ContentPage MainPageContent;

		public MainPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loads MainPage.xaml at runtime when available; otherwise builds the page in code,
		/// registering it as MainPageContent and setting an AnnotationView with font family Icons
		/// as its content.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(MainPage).GetTypeInfo().Assembly.GetName(), ResourcePath = "MainPage.xaml", Instance = this })) {
				__InitComponentRuntime();
				return;
			}
			if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null)) {
				__InitComponentRuntime();
				return;
			}
			var __draw = new global::Trace.View.AnnotationView();
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (__draw, new global::System.Uri("MainPage.xaml"+";assembly="+"Trace", global::System.UriKind.RelativeOrAbsolute), 8, 6);
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (this, new global::System.Uri("MainPage.xaml"+";assembly="+"Trace", global::System.UriKind.RelativeOrAbsolute), 2, 2);
			{
				global::Xamarin.Forms.Internals.INameScope nameScope;
				nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (this) ?? new global::Xamarin.Forms.Internals.NameScope ();global::Xamarin.Forms.Internals.NameScope.SetNameScope (this, nameScope);
				nameScope.RegisterName ("MainPageContent", this);
				if (StyleId == null) StyleId="MainPageContent";
				MainPageContent = this;
				__draw.SetValue (global::Trace.View.AnnotationView.FontFamilyProperty, "Icons" );
				SetValue (Xamarin.Forms.ContentPage.ContentProperty, __draw);
			}
		}
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(MainPage));
			MainPageContent = this.FindByName<Xamarin.Forms.ContentPage>("MainPageContent");
		}
	}
}
