/*
 * Downloads all scripts once in Init and caches them by list id. GetScript then reads only that
 * cache and returns null for an unknown id. Init must run first, because the cache stays null
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelbeRa.Mobile.Scripting
{
    public class ScriptStorage : IScriptStorage
    {
        private readonly IScriptApi _api;
        private Dictionary<int, ScriptSource> _scripts;

        public ScriptStorage(IScriptApi api)
        {
            _api = api;
        }

        public async Task Init()
        {
            var all = await _api.DownloadAll();
            
            // ToDictionary throws if two scripts share a ListId. Calling Init again replaces the
            // whole cache.
            _scripts = all.ToDictionary(p => p.ListId, p => p);
        }

        public ScriptSource GetScript(int listId)
        {
            if (_scripts.ContainsKey(listId))
            {
                return _scripts[listId];
            }

            return null;
        }
    }
}
