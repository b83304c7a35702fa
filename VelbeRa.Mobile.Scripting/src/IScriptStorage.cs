/*
 * Init must finish before GetScript can look a script up by list id.
 */
using System.Threading.Tasks;

namespace VelbeRa.Mobile.Scripting
{
    public interface IScriptStorage
    {
        Task Init();

        ScriptSource GetScript(int listId);
    }
}
