/*
 * Pairs a list id with a parameter bag that starts empty rather than null.
 */
namespace VelbeRa.Mobile.Scripting
{
    public class ScriptContext
    {
        public int ListId { get; set; }

        public ScriptParameters ScriptParameters { get; set; } = new ScriptParameters();
    }

}
