using UnityEngine.SceneManagement;
using System;
using Mirror;
using Tamarin.Firebase;
using UnityEngine;
using UnityEngine.Events;

public class NewNetworkManager : NetworkManager
{
    public DatabaseAccessor database;
    public GameStateInterface gameState;

    public override void OnValidate() {
        base.OnValidate();
    }

    public override void Awake() {
        base.Awake();
        networkAddress = "localhost";
    }

    public override void Start() {
        base.Start();
    }

    public override void LateUpdate() {
        base.LateUpdate();
        if (Time.frameCount % 100 == 0) {
            Debug.Log($"NewNetworkManager is working, {(int)Time.fixedTime} seconds in, {Time.frameCount} frames");
        }
    }

    #region Unity Callbacks

    public override void OnDestroy() {
        base.OnDestroy();
    }

    public override void ConfigureHeadlessFrameRate() {
        base.ConfigureHeadlessFrameRate();
        
    }

    public override void OnApplicationQuit() {
        base.OnApplicationQuit();
    }

    #endregion


    #region Server System Callbacks

    /// <summary>
    /// Switches the server to a new scene.
    /// </summary>
    /// <param name="newSceneName">The name of the new scene.</param>
    public override void ServerChangeScene(string newSceneName) {
        base.ServerChangeScene(newSceneName);
    }

    /// <summary>
    /// Called on the server before the scene change started by ServerChangeScene() is loaded.
    /// </summary>
    /// <param name="newSceneName">The name of the new scene.</param>
    public override void OnServerChangeScene(string newSceneName) {
        
    }

    /// <summary>
    /// Called on server when a scene is completed loaded, when the scene load was not initiated by the server with ServerChangeScene().
    /// </summary>
    /// <param name="sceneName">The name of the new scene.</param>
    public override void OnServerSceneChanged(string sceneName) {
    }

    /// <summary>
    /// Called from ClientChangeScene immediately before SceneManager.LoadSceneAsync is executed
    /// <para>This allows client to do work / cleanup / prep before the scene changes.</para>
    /// </summary>
    /// <param name="newSceneName">Name of the scene that's about to be loaded</param>
    /// <param name="sceneOperation">Scene operation that's about to happen</param>
    /// <param name="customHandling">true to indicate that scene loading will be handled through overrides</param>
    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) {
    }

    /// <summary>
    /// Called on client when a scene is completed loaded, when the scene load was initiated by the server.
    /// <para>Scene changes can cause player objects to be destroyed. The default implementation of OnClientSceneChanged in the NetworkManager is to add a player object for the connection if no player object exists.</para>
    /// </summary>
    public override void OnClientSceneChanged() {
        base.OnClientSceneChanged();
    }


    public override void OnServerConnect(NetworkConnection conn) {
    }

    public override void OnServerReady(NetworkConnection conn) {
        base.OnServerReady(conn);
    }

    public override void OnServerAddPlayer(NetworkConnection conn) {
        Transform startPos = GetStartPosition();
        GameObject player = startPos != null
            ? Instantiate(playerPrefab, startPos.position, startPos.rotation)
            : Instantiate(playerPrefab);
        
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        NetworkServer.AddPlayerForConnection(conn, player);
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        base.OnServerDisconnect(conn);
    }

    public override void OnServerError(NetworkConnection conn, Exception exception) {
    }

    #endregion

    #region Client System Callbacks

    /// <summary>
    /// Called on the client when connected to a server.
    /// <para>The default implementation of this function sets the client as ready and adds a player. Override the function to dictate what happens when the client connects.</para>
    /// </summary>
    public override void OnClientConnect() {
        base.OnClientConnect();
    }

    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.</para>
    /// </summary>
    public override void OnClientDisconnect() {
        base.OnClientDisconnect();
    }

    /// <summary>
    /// Called on clients when a servers tells the client it is no longer ready.
    /// <para>This is commonly used when switching scenes.</para>
    /// </summary>
    public override void OnClientNotReady() {
    }

    public override void OnClientError(Exception exception) {
        Debug.Log(exception);
    }

    #endregion

    #region Start & Stop Callbacks

    // Since there are multiple versions of StartServer, StartClient and StartHost, to reliably customize
    // their functionality, users would need override all the versions. Instead these callbacks are invoked
    // from all versions, so users only need to implement this one case.

    /// <summary>
    /// This is invoked when a host is started.
    /// <para>StartHost has multiple signatures, but they all cause this hook to be called.</para>
    /// </summary>
    public override void OnStartHost() {}

    /// <summary>
    /// This is invoked when a server is started - including when a host is started.
    /// <para>StartServer has multiple signatures, but they all cause this hook to be called.</para>
    /// </summary>
    public override void OnStartServer() {
        CreateGameStateInterface();
        InitializeDatabaseAccessor();
        RegisterHandlers();
    }

    /// <summary>
    /// This is invoked when the client is started.
    /// </summary>
    public override void OnStartClient() {
    }

    /// <summary>
    /// This is called when a host is stopped.
    /// </summary>
    public override void OnStopHost() {}

    /// <summary>
    /// This is called when a server is stopped - including when a host is stopped.
    /// </summary>
    public override void OnStopServer() {
    }
    
    /// <summary>
    /// This is called when a client is stopped.
    /// </summary>
    public override void OnStopClient() {
    }

    #endregion

    void InitializeDatabaseAccessor() {
        // Load
        GameObject databaseAccessorPrefab = (GameObject) Resources.Load("DatabaseAccessor");
        database = Instantiate(databaseAccessorPrefab).GetComponent<DatabaseAccessor>();
        // Spawn
        NetworkServer.Spawn(database.gameObject);
        Debug.Log($"Initializing Database Accessor: {database}");
        database.Init();
    }

    void CreateGameStateInterface() {
        if (GameObject.Find("GameStateInterface(Clone)") != null) {
            Debug.Log("GameStateInterface already created.");
            gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
        }
        else {
            GameObject gameStateInterfacePrefab = (GameObject) Resources.Load("GameStateInterface");
            gameState = Instantiate(gameStateInterfacePrefab).GetComponent<GameStateInterface>();
            NetworkServer.Spawn(gameState.gameObject);
            Debug.Log($"Created New Game State Interface: {gameState}");
        }
    }
    
    void RegisterHandlers() {
        NetworkServer.RegisterHandler<Messager.RankingMessage>(OnServerGetRanking);
        NetworkServer.RegisterHandler<Messager.ConfidenceMessage>(OnServerGetConfidence);
        Debug.Log("Registered Message Handlers on Server");
    }

    void OnServerGetRanking(NetworkConnection conn, Messager.RankingMessage msg) {
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.ranking}, {DebugLogUtils.ListToItemizedString(msg.ranking)}");
        var questionResponse = new QuestionResponse(msg.round, msg.user, msg.ranking, msg.shownRanking);
        AddNewResponseToQuestion(questionResponse);
    }
        
    void AddNewResponseToQuestion(QuestionResponse qR) {
        gameState.AddResponse(qR);
    }

    void OnServerGetConfidence(NetworkConnection conn, Messager.ConfidenceMessage msg) {
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.confidence}, {DebugLogUtils.ListToItemizedString(msg.confidence)}");
        var confidenceResponse = new ConfidenceResponse(msg.round, msg.user, msg.confidence);
        AddNewConfidenceMeasurement(confidenceResponse);
    }
    
    void AddNewConfidenceMeasurement(ConfidenceResponse qR) {
        gameState.AddConfidence(qR);
    }
}
