/*
 * Describes one script: its source text, its name and its list id.
 */
namespace VelbeRa.Mobile.Scripting
{
    public class ScriptSource
    {
        public int ListId { get; set; }

        public string Source { get; set; }

        public string Name { get; set; }
    }
}
