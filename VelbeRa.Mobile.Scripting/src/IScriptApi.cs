/*
 * Fetches every script source in one asynchronous call, as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelbeRa.Mobile.Scripting
{
    public interface IScriptApi
    {
        Task<List<ScriptSource>> DownloadAll();
    }
}
