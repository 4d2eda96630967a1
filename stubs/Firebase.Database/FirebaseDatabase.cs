// Stand-in for the FirebaseDatabase.net package (FirebaseClient): a Firebase Realtime Database.
// No Firebase server is reachable here, so the database is a small working store: one JSON tree
// kept in the device's folder (Handset.DataDir/firebase.json), read and written at each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        public FirebaseClient(string baseUrl)
        {
        }

        /// <summary>The node named resourceName at the root of the database.</summary>
        public ChildQuery Child(string resourceName)
        {
            return new ChildQuery(resourceName);
        }
    }

    /// <summary>A node read from the database: its key and its value.</summary>
    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }

    /// <summary>The JSON tree on the device, one file shared by every client.</summary>
    internal static class Store
    {
        private static readonly object Gate = new object();
        private static long lastPushTicks;

        private static string FilePath => Path.Combine(Handset.DataDir, "firebase.json");

        public static TResult Read<TResult>(IReadOnlyList<string> path, Func<JToken, TResult> read)
        {
            lock (Gate)
            {
                return read(Find(Load(), path));
            }
        }

        public static void Write(IReadOnlyList<string> path, JToken value)
        {
            lock (Gate)
            {
                var root = Load();
                if (path.Count == 0)
                {
                    root = value as JObject ?? new JObject();
                }
                else
                {
                    var parent = root;
                    foreach (var name in path.Take(path.Count - 1))
                    {
                        if (!(parent[name] is JObject next))
                        {
                            next = new JObject();
                            parent[name] = next;
                        }
                        parent = next;
                    }
                    var last = path[path.Count - 1];
                    if (value == null || value.Type == JTokenType.Null)
                    {
                        parent.Remove(last);
                    }
                    else
                    {
                        parent[last] = value;
                    }
                }
                Directory.CreateDirectory(Handset.DataDir);
                File.WriteAllText(FilePath, root.ToString(Formatting.Indented));
            }
        }

        /// <summary>A new key for a pushed child: later pushes sort after earlier ones, as Firebase's do.</summary>
        public static string NewKey()
        {
            long ticks = DateTime.UtcNow.Ticks;
            long last;
            do
            {
                last = Interlocked.Read(ref lastPushTicks);
                if (ticks <= last)
                {
                    ticks = last + 1;
                }
            }
            while (Interlocked.CompareExchange(ref lastPushTicks, ticks, last) != last);
            return "-" + ticks.ToString("x16");
        }

        private static JObject Load()
        {
            if (!File.Exists(FilePath))
            {
                return new JObject();
            }
            var text = File.ReadAllText(FilePath);
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static JToken Find(JToken node, IEnumerable<string> path)
        {
            foreach (var name in path)
            {
                node = (node as JObject)?[name];
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }
    }
}

namespace Firebase.Database.Query
{
    /// <summary>A node of the database, named by its path from the root.</summary>
    public class ChildQuery
    {
        private readonly string[] path;

        internal ChildQuery(string path)
        {
            this.path = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The children of this node, each with its key; empty when the node has none.</summary>
        public Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            var items = Store.Read(path, node =>
                node is JObject obj
                    ? obj.Properties().Select(p => new FirebaseObject<T>(p.Name, p.Value.ToObject<T>())).ToList()
                    : new List<FirebaseObject<T>>());
            return Task.FromResult<IReadOnlyCollection<FirebaseObject<T>>>(items);
        }

        /// <summary>Adds obj as a new child under a generated key.</summary>
        public Task<FirebaseObject<T>> PostAsync<T>(T obj)
        {
            var key = Store.NewKey();
            Store.Write(path.Concat(new[] { key }).ToList(), ToToken(obj));
            return Task.FromResult(new FirebaseObject<T>(key, obj));
        }

        private static JToken ToToken(object obj)
        {
            return obj == null ? JValue.CreateNull() : JToken.FromObject(obj);
        }
    }
}
