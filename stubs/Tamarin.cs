// Stand-in for the Tamarin.Common and Tamarin.Firebase libraries: the Singleton base class, and the database as a
// folder of JSON documents (the path a/b is the file a/b.json under the folder).
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Tamarin.Common
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }
        public virtual void Awake() { Instance = (T)this; }
    }
}

namespace Tamarin.Firebase
{
    public class FirebaseDatabase
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
        readonly string folder;

        public FirebaseDatabase(string folder) { this.folder = folder; }

        string FileOf(string path) => Path.Combine(folder, path + ".json");

        public T Get<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(FileOf(path)), options);

        public void Set<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(path)));
            File.WriteAllText(FileOf(path), JsonSerializer.Serialize(value, options));
        }
    }
}
