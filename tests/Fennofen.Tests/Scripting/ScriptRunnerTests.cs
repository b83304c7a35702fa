/*
 * Runs per-list JavaScript through ScriptRunner, with sources loaded by ScriptStorage from a stub
 * IScriptApi that holds two scripts keyed by list id. Each test awaits a fresh storage's Init,
 * then runs one list's script with an item whose Title is "Pump". A return value comes back in
 * Result, a thrown error in Error with HasError set, and a list without a script gives a null
 * Result and no error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelbeRa.Mobile.Scripting;
using Xunit;

namespace Fennofen.Tests.Scripting
{
    public class ScriptRunnerTests
    {
        private class ScriptApi : IScriptApi
        {
            public Task<List<ScriptSource>> DownloadAll() => Task.FromResult(new List<ScriptSource>
            {
                new ScriptSource { ListId = 1, Name = "title", Source = "function run(ctx) { return ctx.ScriptParameters.GetParameter('item').Title + ' in list ' + ctx.ListId; }" },
                new ScriptSource { ListId = 2, Name = "failing", Source = "function run(ctx) { throw new Error('no title'); }" }
            });
        }

        private static async Task<ScriptRunner> Runner()
        {
            var storage = new ScriptStorage(new ScriptApi());
            // Awaited before the runner is built, so the sources are loaded by the time RunScript
            // is called.
            await storage.Init();
            return new ScriptRunner { ScriptStorage = storage };
        }

        private static ScriptContext Context(int listId) => new ScriptContext
        {
            ListId = listId,
            ScriptParameters = new ScriptParameters().SetParameter(ScriptParameterType.Item, new { Title = "Pump" })
        };

        [Fact]
        public async Task RunsTheListsRunFunctionWithItsParameters()
        {
            var result = (await Runner()).RunScript(Context(1));

            Assert.False(result.HasError);
            Assert.Equal("Pump in list 1", result.Result);
        }

        [Fact]
        public async Task AnExceptionInRunComesBackInError()
        {
            var result = (await Runner()).RunScript(Context(2));

            Assert.True(result.HasError);
            Assert.Contains("no title", result.Error.Message);
            Assert.Null(result.Result);
        }

        [Fact]
        public async Task AListWithoutScriptGivesAnEmptyResult()
        {
            var result = (await Runner()).RunScript(Context(3));

            Assert.Null(result.Result);
            Assert.False(result.HasError);
        }
    }
}
