// Stand-in for the Mirror networking library. Host mode runs server and client in one process; otherwise the
// server listens on TCP port 7777 and clients connect to networkAddress. Lines of JSON carry messages from client
// to server, and from server to client the spawned objects (by prefab name) and their [SyncVar] fields and SyncLists.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Unlike Mirror's SyncVar, this attribute takes no hook to call when the value changes on a
    /// client.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }

    /// <summary>
    /// A plain List in this stub, with no change callbacks, unlike Mirror's SyncList, whose changes
    /// raise callbacks on clients.
    /// </summary>
    public class SyncList<T> : List<T> { }

    public interface NetworkMessage { }

    public enum SceneOperation { Normal, LoadAdditive, UnloadAdditive }

    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
        public GameObject identity;
        internal StreamWriter writer;

        internal void Send(JsonObject message)
        {
            try { writer?.WriteLine(message.ToJsonString()); }
            catch (Exception) { writer = null; }
        }

        public override string ToString() => $"connection({connectionId})";
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
    }

    // The fields that a server shares, as JSON: [SyncVar] fields and SyncLists.
    static class SyncState
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        static IEnumerable<FieldInfo> Fields(NetworkBehaviour b) =>
            b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(SyncVarAttribute)) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(SyncList<>)));

        internal static JsonArray Read(GameObject go) => new JsonArray(go.GetComponents<NetworkBehaviour>()
            .Select(b => (JsonNode)new JsonObject(Fields(b).Select(f => KeyValuePair.Create(f.Name, JsonSerializer.SerializeToNode(f.GetValue(b), f.FieldType, options))))).ToArray());

        internal static void Write(GameObject go, JsonArray states)
        {
            NetworkBehaviour[] behaviours = go.GetComponents<NetworkBehaviour>();
            for (int i = 0; i < behaviours.Length && i < states.Count; i++)
                foreach (FieldInfo f in Fields(behaviours[i]))
                {
                    JsonNode node = states[i][f.Name];
                    if (!f.IsInitOnly) { f.SetValue(behaviours[i], node.Deserialize(f.FieldType, options)); continue; }
                    var list = (IList)f.GetValue(behaviours[i]);
                    list.Clear();
                    foreach (object item in (IList)node.Deserialize(typeof(List<>).MakeGenericType(f.FieldType.GetGenericArguments()), options)) list.Add(item);
                }
        }
    }

    // Reads lines from a socket on its own thread; the frame loop takes them from the queue (null: the peer left).
    class LineReader
    {
        internal static void Start(TcpClient client, Action<string> received) => new Thread(() =>
        {
            try
            {
                var reader = new StreamReader(client.GetStream());
                for (string line; (line = reader.ReadLine()) != null;) received(line);
            }
            catch (Exception) { }
            received(null);
        }) { IsBackground = true }.Start();
    }

    public static class NetworkServer
    {
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static bool active { get; internal set; }
        internal static NetworkConnectionToClient localConnection;
        static readonly Dictionary<string, Action<NetworkConnection, JsonNode>> handlers = new Dictionary<string, Action<NetworkConnection, JsonNode>>();
        static readonly Dictionary<int, (GameObject go, NetworkConnection owner, string state)> spawned = new Dictionary<int, (GameObject, NetworkConnection, string)>();
        static readonly ConcurrentQueue<(NetworkConnectionToClient conn, string line)> incoming = new ConcurrentQueue<(NetworkConnectionToClient, string)>();
        static TcpListener listener;
        static int nextNetId, nextConnectionId;

        internal static void Reset()
        {
            listener?.Stop();
            listener = null;
            active = false;
            localConnection = null;
            connections.Clear();
            handlers.Clear();
            spawned.Clear();
            incoming.Clear();
            NetworkClient.Reset();
        }

        internal static void Listen(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        var conn = new NetworkConnectionToClient { connectionId = Interlocked.Increment(ref nextConnectionId), writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
                        incoming.Enqueue((conn, ""));
                        LineReader.Start(client, line => incoming.Enqueue((conn, line)));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T).FullName] = (conn, body) => handler(conn, body.Deserialize<T>(SyncState.options));

        internal static void Handle(NetworkConnection conn, string type, JsonNode body)
        {
            if (handlers.TryGetValue(type, out var handler)) handler(conn, body);
            else Debug.LogWarning($"No handler registered for {type}");
        }

        /// <summary>
        /// Spawns without any checks here; Mirror's Spawn logs an error and returns when the server
        /// is not active or the object has no NetworkIdentity.
        /// </summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            foreach (NetworkBehaviour b in obj.GetComponents<NetworkBehaviour>())
            {
                b.isServer = true;
                b.isClient = localConnection != null;
                b.isLocalPlayer = ownerConnection != null && ownerConnection == localConnection;
            }
            int netId = ++nextNetId;
            spawned[netId] = (obj, ownerConnection, SyncState.Read(obj).ToJsonString());
            foreach (NetworkConnectionToClient conn in connections.Values.Where(c => c.isReady)) conn.Send(SpawnMessage(netId, conn));
        }

        static JsonObject SpawnMessage(int netId, NetworkConnection to)
        {
            var (go, owner, _) = spawned[netId];
            // The client finds the prefab by this name; Mirror matches prefabs registered with the
            // client by asset ID, and its spawn message also carries position, rotation and scale,
            // which this message leaves out.
            return new JsonObject { ["t"] = "spawn", ["id"] = netId, ["prefab"] = go.prefabName, ["name"] = go.name, ["owner"] = owner == to, ["state"] = SyncState.Read(go) };
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            conn.identity = player;
            if (conn == localConnection) { NetworkClient.localPlayer = player; }
            Spawn(player, conn);
            return true;
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            foreach (int netId in spawned.Keys) conn.Send(SpawnMessage(netId, conn));
        }

        public static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            foreach (int netId in spawned.Where(s => s.Value.owner == conn).Select(s => s.Key).ToList())
            {
                UnityEngine.Object.Destroy(spawned[netId].go);
                spawned.Remove(netId);
                foreach (NetworkConnectionToClient c in connections.Values) c.Send(new JsonObject { ["t"] = "destroy", ["id"] = netId });
            }
        }

        // Runs in the network manager's LateUpdate: takes the clients' lines, then sends what changed.
        internal static void Update(NetworkManager manager)
        {
            while (incoming.TryDequeue(out var item))
            {
                NetworkConnectionToClient conn = item.conn;
                if (item.line == "") { connections[conn.connectionId] = conn; manager.OnServerConnect(conn); continue; }
                if (item.line == null) { manager.OnServerDisconnect(conn); continue; }
                JsonNode message = JsonNode.Parse(item.line);
                switch ((string)message["t"])
                {
                    case "ready": manager.OnServerReady(conn); break;
                    case "addplayer": manager.OnServerAddPlayer(conn); break;
                    case "msg": Handle(conn, (string)message["type"], message["body"]); break;
                }
            }
            // Every LateUpdate, any change is sent as the object's whole state; Mirror sends only
            // dirty fields, at each behaviour's sync interval.
            foreach (int netId in spawned.Keys.ToList())
            {
                var (go, owner, last) = spawned[netId];
                JsonArray state = SyncState.Read(go);
                string now = state.ToJsonString();
                if (now == last) continue;
                spawned[netId] = (go, owner, now);
                foreach (NetworkConnectionToClient conn in connections.Values.Where(c => c.isReady))
                    conn.Send(new JsonObject { ["t"] = "state", ["id"] = netId, ["state"] = state.DeepClone() });
            }
        }
    }

    public static class NetworkClient
    {
        public static NetworkConnection connection { get; internal set; }
        public static GameObject localPlayer { get; internal set; }
        public static bool active => connection != null;
        static readonly ConcurrentQueue<string> incoming = new ConcurrentQueue<string>();
        static readonly Dictionary<int, GameObject> spawned = new Dictionary<int, GameObject>();
        static bool connected;

        internal static void Reset()
        {
            connection = null;
            localPlayer = null;
            connected = false;
            incoming.Clear();
            spawned.Clear();
        }

        internal static void Connect(string address, int port)
        {
            var client = new TcpClient(address, port);
            connection = new NetworkConnection { writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
            LineReader.Start(client, line => incoming.Enqueue(line));
        }

        // In host mode the message goes straight to the server's handler, with the host's connection.
        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            JsonNode body = JsonSerializer.SerializeToNode(message, SyncState.options);
            if (connection == NetworkServer.localConnection) NetworkServer.Handle(connection, typeof(T).FullName, body);
            else connection.Send(new JsonObject { ["t"] = "msg", ["type"] = typeof(T).FullName, ["body"] = body });
        }

        public static void Ready()
        {
            if (connection == NetworkServer.localConnection) NetworkManager.singleton.OnServerReady(connection);
            else connection.Send(new JsonObject { ["t"] = "ready" });
            connection.isReady = true;
        }

        public static void AddPlayer()
        {
            if (connection == NetworkServer.localConnection) NetworkManager.singleton.OnServerAddPlayer(connection);
            else connection.Send(new JsonObject { ["t"] = "addplayer" });
        }

        // Runs in the network manager's LateUpdate: spawns, updates and destroys the server's objects.
        internal static void Update(NetworkManager manager)
        {
            if (!connected) { connected = true; manager.OnClientConnect(); }
            while (incoming.TryDequeue(out string line))
            {
                if (line == null) { connection = null; manager.OnClientDisconnect(); return; }
                JsonNode message = JsonNode.Parse(line);
                int netId = (int)message["id"];
                switch ((string)message["t"])
                {
                    case "spawn":
                        string prefabName = (string)message["prefab"];
                        GameObject prefab = manager.playerPrefab != null && manager.playerPrefab.name == prefabName ? manager.playerPrefab : (GameObject)Resources.Load(prefabName);
                        GameObject go = UnityEngine.Object.Instantiate(prefab);
                        go.name = (string)message["name"];
                        foreach (NetworkBehaviour b in go.GetComponents<NetworkBehaviour>()) { b.isClient = true; b.isLocalPlayer = (bool)message["owner"]; }
                        SyncState.Write(go, message["state"].AsArray());
                        spawned[netId] = go;
                        if ((bool)message["owner"]) { localPlayer = go; }
                        break;
                    case "state": if (spawned.TryGetValue(netId, out GameObject target)) SyncState.Write(target, message["state"].AsArray()); break;
                    case "destroy": if (spawned.Remove(netId, out GameObject gone)) UnityEngine.Object.Destroy(gone); break;
                }
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public string networkAddress = "localhost";
        public int port = 7777;
        public GameObject playerPrefab;

        public virtual void OnValidate() { }
        public virtual void Awake() { singleton = this; }
        public virtual void Start() { }

        public virtual void LateUpdate()
        {
            if (NetworkServer.active) NetworkServer.Update(this);
            if (NetworkClient.active && NetworkClient.connection != NetworkServer.localConnection) NetworkClient.Update(this);
        }

        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }

        /// <summary>
        /// Always null here; Mirror's returns one of the registered NetworkStartPosition
        /// transforms, and null only when none are registered.
        /// </summary>
        public Transform GetStartPosition() => null;

        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
            NetworkServer.Listen(port);
        }

        public void StartClient()
        {
            NetworkClient.Connect(networkAddress, port);
            OnStartClient();
        }

        // Host mode: the server, and a client in the same process on the host's connection.
        public void StartHost()
        {
            // This never calls Listen, so no remote client can join; Mirror's host mode also
            // accepts remote clients.
            NetworkServer.active = true;
            OnStartServer();
            var conn = new NetworkConnectionToClient { connectionId = 0 };
            NetworkServer.localConnection = conn;
            NetworkServer.connections[0] = conn;
            NetworkClient.connection = conn;
            OnStartHost();
            OnStartClient();
            OnServerConnect(conn);
            OnClientConnect();
        }

        /// <summary>
        /// Does nothing here; Mirror's loads the new scene on the server and tells the clients to
        /// load it.
        /// </summary>
        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);
        public virtual void OnServerAddPlayer(NetworkConnection conn) => NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));

        // A participant who leaves loses their player object and is dropped from the connections.
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
            NetworkServer.connections.Remove(conn.connectionId);
        }

        public virtual void OnServerError(NetworkConnection conn, Exception exception) { }

        public virtual void OnClientConnect()
        {
            NetworkClient.Ready();
            NetworkClient.AddPlayer();
        }

        public virtual void OnClientDisconnect() => Debug.Log("Disconnected from the server.");
        public virtual void OnClientNotReady() { }
        public virtual void OnClientError(Exception exception) { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
    }
}
