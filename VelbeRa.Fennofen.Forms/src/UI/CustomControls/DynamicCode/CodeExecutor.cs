using System;
using Jint;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.DynamicCode
{
    /// <summary>Outcome of a script run on the UI test page.</summary>
    public class ScriptResultEventArgs : EventArgs
    {
        public ScriptResultEventArgs(string stringResult, Exception error)
        {
            StringResult = stringResult;
            Error = error;
        }

        public string StringResult { get; }
        public Exception Error { get; }
        public bool HasError => Error != null;
    }

    /// <summary>
    /// Debug control of the UI test page: JavaScript typed into it is run (Jint) when "Run" is
    /// tapped, and the value of its last statement, or the error, is reported by ScriptResultEvent.
    /// </summary>
    public class CodeExecutor : ContentView
    {
        private readonly Editor _code = new Editor { HeightRequest = 80, AutomationId = "AutomationId_CodeExecutor_Code" };

        public event EventHandler<ScriptResultEventArgs> ScriptResultEvent;

        public CodeExecutor()
        {
            var run = new Button { Text = "Run", AutomationId = "AutomationId_CodeExecutor_Run" };
            run.Clicked += (s, e) => ScriptResultEvent?.Invoke(this, Execute(_code.Text));
            Content = new StackLayout { Children = { _code, run } };
        }

        public static ScriptResultEventArgs Execute(string code)
        {
            try
            {
                var value = new Engine().Execute(code ?? string.Empty).GetCompletionValue();
                return new ScriptResultEventArgs(value.IsUndefined() ? string.Empty : value.ToString(), null);
            }
            catch (Exception ex)
            {
                return new ScriptResultEventArgs(null, ex);
            }
        }
    }
}
