/*
 * Drives one hosted game for the tests. The constructor copies the sample JSON files into a
 * temporary folder, may overwrite the settings and the questions, resets the engine's static
 * state, builds the scene and starts the host. Dispose resets again and deletes the folder. Time
 * advances only through Frames, and each command is followed by a few frames so that its effects
 * land.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One game in host mode on the example's scene, with a copy of the sample session; frames run without the clock.
public class Game : IDisposable
{
    public readonly string folder = Directory.CreateTempSubdirectory("session").FullName;
    public readonly GameScene scene;

    public Game(string settings = null, string questions = null)
    {
        string sample = AppContext.BaseDirectory;
        // Walks up parent folders from the build output until one holds src/Database.
        while (!Directory.Exists(Path.Combine(sample, "src", "Database"))) { sample = Path.GetDirectoryName(sample); }
        foreach (string file in Directory.GetFiles(Path.Combine(sample, "src", "Database"), "*.json")) { File.Copy(file, Path.Combine(folder, Path.GetFileName(file))); }
        if (settings != null) { File.WriteAllText(Path.Combine(folder, "settings.json"), settings); }
        if (questions != null) { File.WriteAllText(Path.Combine(folder, "questions.json"), questions); }
        EngineLoop.Reset();
        scene = GameScene.Build(folder);
        scene.network.StartHost();
        Frames(2);
    }

    /// <summary>
    /// Gives JSON; the bool is lowered because C# prints True. With responsesPerRound 2 it yields
    /// "responsesPerRound": 2 and "useFlips": true.
    /// </summary>
    public static string Settings(string followUp = "none", int responsesPerRound = 1, bool useFlips = true, float clipping = 0) =>
        $"{{\"responsesPerRound\": {responsesPerRound}, \"aggregationMechanism\": \"probabilistic\", \"clipping\": {clipping}, \"useFlips\": {useFlips.ToString().ToLower()}, \"followUpQuestion\": \"{followUp}\"}}";

    /// <summary>
    /// Looks the object up by the name its instantiated copy gets.
    /// </summary>
    public GameStateInterface State => GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
    public ListController List => scene.listController;
    public List<string> Tiles => List.GetCurrentOrder();
    public string Screen => scene.Look();

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) { EngineLoop.RunFrame(); }
    }

    /// <summary>
    /// Sixty frames a second, cut down: Seconds(15) runs 900 frames, and 0.01 runs none.
    /// </summary>
    public void Seconds(float seconds) => Frames((int)(seconds * 60));

    // A player's command, then a few frames
    public string Do(string command)
    {
        string output = scene.Execute(command);
        Frames(3);
        return output;
    }

    public void DragTile(int from, int to) => Do($"drag \"{Tiles[from]}\" \"{Tiles[to]}\"");

    // From the start screen to the first page, through the tutorial
    public void Begin(bool getStarted = true)
    {
        Do("set Name Ada");
        Do("click Start");
        Do("click Show Animation");
        Seconds(15);
        Do("click Begin");
        if (getStarted) { Do("click Get Started"); }
    }

    // Another participant's ranking of a page, as their program sends it
    public static void SendRanking(string user, int page, List<string> ranking) =>
        NetworkClient.Send(new Messager.RankingMessage { ranking = ranking, shownRanking = ranking, user = new User(user), round = page });

    public void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(folder, true);
    }
}
