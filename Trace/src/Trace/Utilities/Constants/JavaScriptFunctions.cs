namespace Trace.Utilities.Constants
{
    /// <summary>Calls into the annotation page (index.html) that take no arguments.</summary>
    public static class JavaScriptFunctions
    {
        public const string Undo = "undo()";

        // The page answers with ShowSavingIndicator, then GetAnnotatedImagePath|<png data URI>.
        public const string Save = "save()";

        // Drops the drawing, so the page holds nothing once the annotation is cancelled.
        public const string Close = "discard()";
    }
}
