using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Services.Storage;

namespace VelbeRa.Fennofen.Core.Services.Database
{
    /// <summary>A stored application setting (key and text value).</summary>
    public class ApplicationSetting
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The SQLite file that holds the profiles and the application settings, under the storage
    /// folder. Opened on first use; InitializeDatabase opens it at start.
    /// </summary>
    public class ProfilesDatabaseService : IProfilesDatabaseService
    {
        public const string FileName = "profiles.db3";

        private readonly IStorageService _storageService;
        private readonly object _lock = new object();
        private SQLiteConnection _connection;

        public ProfilesDatabaseService(IStorageService storageService)
        {
            _storageService = storageService;
        }

        public Task InitializeDatabase() => Task.Run(() => Run(c => 0));

        /// <summary>Runs the work on the open database, one caller at a time.</summary>
        public T Run<T>(Func<SQLiteConnection, T> work)
        {
            lock (_lock)
            {
                if (_connection == null)
                {
                    _connection = new SQLiteConnection(_storageService.GetDatabasePath(FileName));
                    _connection.CreateTable<Profile>();
                    _connection.CreateTable<ApplicationSetting>();
                }

                return work(_connection);
            }
        }

        public List<Profile> GetProfiles() => Run(c => c.Table<Profile>().ToList());

        public Profile GetProfile(int id) => Run(c => c.Find<Profile>(id));

        public void SaveProfile(Profile profile) => Run(c => profile.Id == 0 ? c.Insert(profile) : c.Update(profile));

        public void DeleteProfile(Profile profile) => Run(c => c.Delete<Profile>(profile.Id));

        public string GetSetting(string key) => Run(c => c.Find<ApplicationSetting>(key)?.Value);

        public void SetSetting(string key, string value) => Run(c => c.InsertOrReplace(new ApplicationSetting { Key = key, Value = value }));
    }

    /// <summary>
    /// The database of the active profile: one SQLite file per profile under the storage folder,
    /// open while that profile is loaded. Tables are created on first use of their entity.
    /// </summary>
    public class SingleProfileDatabaseService : IDatabaseService
    {
        private readonly IStorageService _storageService;
        private readonly HashSet<Type> _tables = new HashSet<Type>();
        private readonly object _lock = new object();
        private SQLiteConnection _connection;

        public SingleProfileDatabaseService(IStorageService storageService)
        {
            _storageService = storageService;
        }

        public bool IsInitialized => _connection != null;

        /// <summary>The id of the profile whose database is open; 0 when none is.</summary>
        public int ProfileId { get; private set; }

        public static string FileName(int profileId) => $"profile_{profileId}.db3";

        public Task Open(Profile profile) => Task.Run(() =>
        {
            lock (_lock)
            {
                if (_connection != null && ProfileId == profile.Id)
                {
                    return;
                }

                CloseConnection();
                _connection = new SQLiteConnection(_storageService.GetDatabasePath(FileName(profile.Id)));
                ProfileId = profile.Id;
            }
        });

        public void Close()
        {
            lock (_lock)
            {
                CloseConnection();
            }
        }

        /// <summary>Closes the profile's database if it is open and deletes its file.</summary>
        public void Delete(Profile profile)
        {
            lock (_lock)
            {
                if (ProfileId == profile.Id)
                {
                    CloseConnection();
                }

                var path = _storageService.GetDatabasePath(FileName(profile.Id));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>Runs the work on the active profile's database (its table of T created first).</summary>
        public TResult Run<T, TResult>(Func<SQLiteConnection, TResult> work)
        {
            lock (_lock)
            {
                var connection = _connection ?? throw new NoActiveProfileException();
                if (_tables.Add(typeof(T)))
                {
                    connection.CreateTable(typeof(T));
                }

                return work(connection);
            }
        }

        public Task InsertAsync<T>(T entity) where T : new() => Task.Run(() => Run<T, int>(c => c.Insert(entity)));

        /// <summary>The entity with the id; null (default) when there is none.</summary>
        public Task<T> GetAsync<T>(int id) where T : new() => Task.Run(() => Run<T, T>(c => c.Find<T>(id)));

        private void CloseConnection()
        {
            _connection?.Close();
            _connection = null;
            _tables.Clear();
            ProfileId = 0;
        }
    }
}
