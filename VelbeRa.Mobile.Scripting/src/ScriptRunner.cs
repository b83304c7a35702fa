/*
 * Looks up a JavaScript source by the context's ListId, runs its run function with Jint and
 * returns the value or caught exception in a ScriptResult; storage must be set on the shared
 * instance first.
 */
using System;
using Jint;
using Jint.Native;

namespace VelbeRa.Mobile.Scripting
{
    public class ScriptRunner
    {
        private static ScriptRunner _instance;
        public IScriptStorage ScriptStorage { get; set; }

        public ScriptResult RunValidationScript(ScriptContext context)
        {
            return RunScript(context);
        }

        public ScriptResult RunScript(ScriptContext context)
        {
            ScriptResult result = new ScriptResult();
            if (ScriptStorage == null)
            {
                throw new Exception("You need to set scripts storage");
            }
            
            ScriptSource script = ScriptStorage.GetScript(context.ListId);
            // No script for the ListId yields an empty result.
            if (script != null)
            {
                // Errors while executing the source itself occur outside the try and propagate to
                // the caller.
                Engine engine = new Engine(cfg => cfg.AllowClr()).Execute(script.Source);
                try
                {
                    JsValue returnVal = engine.Invoke("run", context);
                    result.Result = returnVal.ToObject();
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                
            }
            return result;
        }

        /// <summary>
        /// Created on first access, without locking.
        /// </summary>
        public static ScriptRunner Instance => _instance ?? (_instance = new ScriptRunner());
    }

}
