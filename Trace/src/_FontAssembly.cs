/*
 * Declares an empty public class whose parameterless constructor does nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

public class _FontAssembly {

	public _FontAssembly ()
	{
	}
}
