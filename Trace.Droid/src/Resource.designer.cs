#pragma warning disable 1591

namespace Trace.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.3.31")]
    public partial class Resource {
        public partial class Style {
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
