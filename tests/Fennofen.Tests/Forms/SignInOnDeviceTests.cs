using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using FennofenServer;
using Microsoft.AspNetCore.Builder;
using Phone;
using Prism.Ioc;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fennofen.Tests.FormsApp
{
    [Collection("Device")]
    public class SignInOnDeviceTests : IAsyncLifetime
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fennofen-forms-" + Guid.NewGuid().ToString("N"));
        private WebApplication _server;

        public async Task InitializeAsync() => _server = await ServerHost.StartAsync("http://127.0.0.1:0");

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void AManualSignInOpensTheWelcomePageAndLoggingOutReturnsToTheProfiles()
        {
            using var phone = new TextPhone(new StringWriter(), _root);
            phone.Boot(() =>
            {
                Xamarin.Forms.Forms.Init();
                DeviceHost.LoadApplication(new App(new TestSetup(_root)));
            });
            Assert.Contains("[AutomationId_ProfileMGMT_CreateNewProfile] \"NEW PROFILE\"", phone.LastScreen);

            foreach (var line in new[]
                     {
                         "tap AutomationId_ProfileMGMT_CreateNewProfile", "tap AutomationId_ProfileMGMT_CreateProfileManually",
                         "type AutomationId_ProfileMGMT_SettingsPage_URL " + _server.BaseUrl() + "/", "tap NEXT", "wait 1500",
                         "type AutomationId_ProfileMGMT_CustomLogin_UserName demo", "type AutomationId_ProfileMGMT_CustomLogin_Password fennofen",
                         "type AutomationId_ProfileMGMT_PINSetupPage_PIN1 1234", "type AutomationId_ProfileMGMT_PINSetupPage_PIN2 1234", "wait 2000"
                     })
            {
                phone.Execute(line);
            }

            Assert.Contains("(over WelcomePage)", phone.LastScreen);
            phone.Execute("back");
            Assert.Contains("=== WelcomePage ===", phone.LastScreen);
            Assert.Contains("\"Good ", phone.LastScreen);

            phone.Execute("tap AutomationId_AppHeader_LogoutButton");
            phone.Execute("tap Yes");
            Assert.Contains("=== ProfilesListPage ===", phone.LastScreen);
            Assert.Contains("[AutomationId_ProfileMGMT_ProfileCard_demo] \"demo\"", phone.LastScreen);
        }

        /// <summary>The app's registrations with the phone's own services plain: storage in a folder, the rest doing nothing.</summary>
        private sealed class TestSetup : AppSetup
        {
            private static readonly string[] PlatformServices =
            {
                "IIntentService", "IFileService", "IImageService", "ISettingsService", "IDeviceSpecificService", "IAttachmentHelper",
                "INotificationService", "IHttpClientSettings", "IPermissionService", "INetworkTypeService", "INetworkSignalService", "IUiManipulation"
            };

            private readonly string _root;

            public TestSetup(string root) => _root = root;

            public override void RegisterTypes(IContainerRegistry builder)
            {
                base.RegisterTypes(builder);
                builder.RegisterInstance<IStorageService>(new FolderStorage(_root));
                builder.RegisterSingleton<IDatabaseService, SingleProfileDatabaseService>();
                var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("VelbeRa")).SelectMany(a => a.GetTypes());
                foreach (var type in types.Where(t => t.IsInterface && PlatformServices.Contains(t.Name)))
                {
                    builder.RegisterInstance(type, Idle.Create(type));
                }
            }
        }

        private sealed class FolderStorage : BaseStorageService
        {
            public FolderStorage(string root) => RootFolder = root;

            public override string RootFolder { get; }
        }

        /// <summary>A platform service that does nothing: defaults, completed tasks, fresh subjects.</summary>
        public class Idle : DispatchProxy
        {
            public static object Create(Type type) =>
                typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes).MakeGenericMethod(type, typeof(Idle)).Invoke(null, null);

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                if (type == typeof(void))
                    return null;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                        .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Subject<>))
                    return Activator.CreateInstance(type);
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
