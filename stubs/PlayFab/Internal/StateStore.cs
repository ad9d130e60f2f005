// Stand-in machinery for the PlayFab server (not SDK API): the title's state in a JSON file under PLAYFAB_DATA_DIR (default: a "server" folder under Application.persistentDataPath), read and written whole for each request under a lock file, so a second run or another player's process sees the same state.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace PlayFab.Internal
{
    internal static class StateStore
    {
        private const string DataDirVariable = "PLAYFAB_DATA_DIR";
        private const string StateFileName = "playfab-state.json";
        private const string LockFileName = "playfab-state.lock";
        private const int LockAttempts = 500;

        private static readonly object sync = new object();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };

        public static string DataDirectory
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(DataDirVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Application.persistentDataPath, "server");
                }
                return folder;
            }
        }

        /// <summary>
        /// Runs a request that only reads the state.
        /// </summary>
        public static T Read<T>(Func<ServerState, T> request)
        {
            return Run(request, false);
        }

        /// <summary>
        /// Runs a request that may change the state; the state is written back only when the
        /// request succeeds.
        /// </summary>
        public static T Update<T>(Func<ServerState, T> request)
        {
            return Run(request, true);
        }

        private static T Run<T>(Func<ServerState, T> request, bool write)
        {
            lock (sync)
            {
                string folder = DataDirectory;
                Directory.CreateDirectory(folder);
                using (FileStream lockFile = AcquireLock(Path.Combine(folder, LockFileName)))
                {
                    string statePath = Path.Combine(folder, StateFileName);
                    bool created;
                    ServerState state = Load(statePath, out created);
                    T answer = request(state);
                    if (write || created)
                    {
                        Save(statePath, state);
                    }
                    return answer;
                }
            }
        }

        private static FileStream AcquireLock(string lockPath)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    if (attempt >= LockAttempts)
                    {
                        throw new ServerFailure(PlayFabErrorCode.Unknown, "The server state is locked by another process: " + lockPath);
                    }
                    Thread.Sleep(10);
                }
            }
        }

        private static ServerState Load(string statePath, out bool created)
        {
            created = false;
            if (!File.Exists(statePath))
            {
                created = true;
                return ServerState.CreateNew();
            }

            try
            {
                ServerState state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(statePath), jsonOptions);
                if (state == null)
                {
                    throw new JsonException("empty state");
                }
                return state;
            }
            catch (JsonException e)
            {
                // The file is left as it is, so nothing the players kept is overwritten.
                throw new ServerFailure(PlayFabErrorCode.Unknown, "The server state file is unreadable: " + statePath + " (" + e.Message + ")");
            }
        }

        private static void Save(string statePath, ServerState state)
        {
            string temporaryPath = statePath + ".tmp";
            File.WriteAllText(temporaryPath, JsonSerializer.Serialize(state, jsonOptions));
            File.Move(temporaryPath, statePath, true);
        }
    }
}
