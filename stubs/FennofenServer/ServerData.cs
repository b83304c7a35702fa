// Part of the Fennofen server stand-in: the installation's data (data.json), kept in memory, and the sign-in sessions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;

namespace FennofenServer
{
    public class ServerData
    {
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();

        public Installation Installation { get; set; } = new Installation();
        public Dictionary<string, FeatureStatus> Features { get; set; } = new Dictionary<string, FeatureStatus>();
        public List<ServerUser> Users { get; set; } = new List<ServerUser>();
        public List<OneTimeToken> OneTimeTokens { get; set; } = new List<OneTimeToken>();
        public List<ServerWorkspace> Workspaces { get; set; } = new List<ServerWorkspace>();
        public ServerMaintenance Maintenance { get; set; }

        /// <summary>The installation's content (lists, items, ...), for setting up and checking it in-process.</summary>
        [JsonIgnore]
        public ContentData Content { get; set; }

        public static ServerData Load(string path) => JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));

        public ServerUser FindUser(string name, string password) =>
            Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.Password == password);

        /// <summary>A one-time token signs in once; afterwards (or when unknown) it gives null.</summary>
        public ServerUser UseOneTimeToken(string token)
        {
            lock (OneTimeTokens)
            {
                var entry = OneTimeTokens.FirstOrDefault(t => t.Token == token);
                if (entry == null)
                {
                    return null;
                }

                OneTimeTokens.Remove(entry);
                return Users.FirstOrDefault(u => string.Equals(u.Name, entry.User, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>A new bearer token for the user, valid for the installation's token lifetime.</summary>
        public string IssueToken(ServerUser user)
        {
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = new Session(user, DateTime.UtcNow.AddMinutes(Installation.TokenLifetimeMinutes));
            return token;
        }

        /// <summary>The user of the request's bearer token; null when it has none, an unknown one or an expired one.</summary>
        public ServerUser Authenticate(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            const string prefix = "Bearer ";
            if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || !_sessions.TryGetValue(header.Substring(prefix.Length).Trim(), out var session))
            {
                return null;
            }

            return session.ExpiresUtc > DateTime.UtcNow ? session.User : null;
        }

        /// <summary>Lets every issued token run out now (what a server does when sessions time out).</summary>
        public void ExpireTokens()
        {
            foreach (var key in _sessions.Keys)
            {
                _sessions[key] = new Session(_sessions[key].User, DateTime.UtcNow.AddSeconds(-1));
            }
        }

        public FeaturesList FeaturesList() => new FeaturesList
        {
            Features = Features.Where(f => Enum.IsDefined(typeof(Features), f.Key))
                .Select(f => new Feature((Features)Enum.Parse(typeof(Features), f.Key), f.Value)).ToList()
        };

        private class Session
        {
            public Session(ServerUser user, DateTime expiresUtc)
            {
                User = user;
                ExpiresUtc = expiresUtc;
            }

            public ServerUser User { get; }
            public DateTime ExpiresUtc { get; }
        }
    }

    public class Installation
    {
        public string CompanyName { get; set; }
        public int ApiVersion { get; set; } = ApiMetadata.Version;
        public string ServerVersion { get; set; }
        public AuthenticationType AuthenticationType { get; set; } = AuthenticationType.Forms;
        public int TokenLifetimeMinutes { get; set; } = 480;
    }

    public class ServerUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public string LocaleCode { get; set; }
        public string TimeZoneIanaId { get; set; }
        public HomePageType HomePageType { get; set; }
        public int? HomepageListId { get; set; }
        public int InactiveSessionDuration { get; set; }

        public UserModel ToDto() => new UserModel { Id = Id, Name = Name, LanguageCode = LanguageCode, LocaleCode = LocaleCode, TimeZoneIanaId = TimeZoneIanaId };
    }

    public class OneTimeToken
    {
        public string Token { get; set; }
        public string User { get; set; }
    }

    public class ServerWorkspace
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string Code { get; set; }
        public bool IsCoverPageVisible { get; set; }
        public List<NavigationMenuNode> Lists { get; set; } = new List<NavigationMenuNode>();
    }

    public class ServerMaintenance
    {
        public string Message { get; set; }
        public DateTime DisplayFrom { get; set; }
        public DateTime DisplayTo { get; set; }
    }
}
