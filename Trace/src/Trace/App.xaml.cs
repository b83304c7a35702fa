/*
 * Starts the application: loads App.xaml, then sets a new MainPage as the root page; the start,
 * sleep and resume hooks do nothing.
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
	[XamlFilePath("App.xaml")]
	public class App : Xamarin.Forms.Application
	{
		public App()
		{
			InitializeComponent();
			MainPage = new MainPage();
		}

		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}
		/// <summary>
		/// Loads App.xaml at runtime when a resource loader or file provider supplies it; otherwise
		/// it only registers source info and a name scope.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(App).GetTypeInfo().Assembly.GetName(), ResourcePath = "App.xaml", Instance = this })) {
				__InitComponentRuntime();
				return;
			}
			if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null)) {
				__InitComponentRuntime();
				return;
			}

			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (this, new global::System.Uri("App.xaml"+";assembly="+"Trace", global::System.UriKind.RelativeOrAbsolute), 2, 2);
			var rs = global::Xamarin.Forms.Internals.NameScope.GetNameScope (this) ?? new global::Xamarin.Forms.Internals.NameScope ();global::Xamarin.Forms.Internals.NameScope.SetNameScope (this, rs);
		}
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(App));
		}
	}
}
