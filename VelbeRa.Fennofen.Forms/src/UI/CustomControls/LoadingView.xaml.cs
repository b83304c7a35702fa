/*
 * A content view that starts a looping animation on Play and pauses it on Pause.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LoadingView : global::Xamarin.Forms.ContentView {
        public LoadingView() {
            // InitializeComponent loads the XAML and sets AnimationView, which Play and Pause use.
            this.InitializeComponent();
        }
        
        public void Play() {
            // Loop is set before each Play so the animation repeats until Pause is called.
            this.AnimationView.Loop = true;
            this.AnimationView.Play();
        }
        
        public void Pause() {
            this.AnimationView.Pause();
        }
    }
}
