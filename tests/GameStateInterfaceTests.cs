/*
 * Checks the server's game state through a hosted Game. Rankings and confidences sent with
 * NetworkClient as other participants change the responses, the active page, the aggregated
 * rankings and the files in the session folder. The sample database has two questions of two
 * rounds each over five cities, which the page arrays show. Each test builds and disposes its own
 * game, and the engine state is static.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Mirror;
using Xunit;

// The server's rules, with the session that DatabaseAccessor loads and saves.
public class GameStateInterfaceTests
{
    static readonly List<string> cities = new List<string> { "Tokyo", "Delhi", "Shanghai", "Cairo", "Lagos" };

    [Fact]
    public void LoadsEachQuestionOnceForEachOfItsRounds()
    {
        using Game game = new Game();
        GameStateInterface state = game.State;
        Assert.Equal(4, state.numPages);
        Assert.Equal(new[] { 0, 1, 0, 1 }, state.pageRounds);
        // Page i is round pageRounds[i] of question pageQuestionIDs[i].
        Assert.Equal(new[] { 0, 0, 1, 1 }, state.pageQuestionIDs);
        // Both rounds of a question share one settings object, which is checked by reference.
        Assert.Same(state.pageSettings[0], state.pageSettings[1]);
        Assert.Equal(cities, state.pageRankings[0]);
        Assert.Equal(3, state.GetPageFlips(1));
        Assert.Equal(1, state.minResponsesToNextRound);
        Assert.Equal(FollowUpQuestionType.topBot, state.sessionSettings.followUpQuestion);
    }

    [Fact]
    public void SavesResponsesAndConfidencesUnderTheSession()
    {
        using Game game = new Game();
        Game.SendRanking("Bo", 0, cities);
        NetworkClient.Send(new Messager.ConfidenceMessage { confidence = new List<float> { 0.25f }, user = new User("Bo"), round = 0 });
        game.Frames(100);
        string session = Path.Combine(game.folder, "sessions", game.State.sessionID);
        JsonNode response = JsonNode.Parse(File.ReadAllText(Path.Combine(session, "responses.json")))[0];
        Assert.Equal("Bo", (string)response["user"]["username"]);
        Assert.Equal(cities, response["finalList"].AsArray().Select(o => (string)o));
        JsonNode confidence = JsonNode.Parse(File.ReadAllText(Path.Combine(session, "confidences.json")))[0];
        Assert.Equal(0.25, (double)confidence["responses"][0]);
    }

    [Fact]
    public void NextPageOpensOnceTheLastRoundHasEnoughResponses()
    {
        using Game game = new Game(Game.Settings(responsesPerRound: 2));
        GameStateInterface state = game.State;
        Game.SendRanking("Bo", 0, cities);
        // No frames run between the sends and the checks, so these checks rely on host-mode
        // messages being handled inside Send.
        Assert.Equal(0, state.activePageID); // Round 2 of the question waits for a second ranking
        // Bo's ranking of page 0 counts toward page 1, but it is not yet aggregated.
        Assert.Equal(1, state.GetNumResponsesToPage(1));
        Assert.Equal(0, state.GetNumResponsesInAggregation(1));
        Game.SendRanking("Cy", 0, cities);
        Assert.Equal(1, state.activePageID);
        Game.SendRanking("Bo", 1, cities);
        Assert.Equal(2, state.activePageID); // A first round opens at once
        Game.SendRanking("Bo", 2, cities);
        Game.SendRanking("Cy", 2, cities);
        Assert.Equal(3, state.activePageID);
        Assert.True(state.IsFinished(3));
    }

    [Fact]
    public void PageRankingIsTheBordaCountAndCountsEachItemsRanks()
    {
        using Game game = new Game();
        GameStateInterface state = game.State;
        Assert.Equal(cities.OrderBy(o => o), state.GetPageRanking(0, new User("Bo")).OrderBy(o => o));
        Game.SendRanking("Bo", 0, new List<string> { "Tokyo", "Delhi", "Shanghai", "Cairo", "Lagos" });
        Game.SendRanking("Cy", 0, new List<string> { "Delhi", "Shanghai", "Tokyo", "Cairo", "Lagos" });
        // Summed positions: Delhi 1+0=1, Tokyo 0+2=2, Shanghai 2+1=3, Cairo 3+3=6, Lagos 4+4=8,
        // ascending.
        Assert.Equal(new[] { "Delhi", "Tokyo", "Shanghai", "Cairo", "Lagos" }, state.pageRankings[0]);
        // Only Cy put Tokyo at index 2, while both put Lagos last at index 4.
        Assert.Equal(1, state.itemRankCounter[0][state.GetRankCounterIndex(0, 2, cities.IndexOf("Tokyo"))]);
        Assert.Equal(2, state.itemRankCounter[0][state.GetRankCounterIndex(0, 4, cities.IndexOf("Lagos"))]);
    }

    [Fact]
    public void ProbabilisticRankingFollowsTheCountsAndClipsRareRanks()
    {
        using Game game = new Game(Game.Settings(clipping: 0.3f));
        GameStateInterface state = game.State;
        List<string> reversed = Enumerable.Reverse(cities).ToList();
        Game.SendRanking("Bo", 0, reversed);
        Assert.Equal(reversed, state.GetPageRanking(1, new User("Ada"))); // One ranking is given back as it is
        for (int i = 0; i < 3; i++) { Game.SendRanking("User" + i, 0, cities); }
        // Each item's reversed place now has a share of 1/4 = 0.25, under the clipping of 0.3, so
        // every draw gives the cities order. It is repeated because the draw is random.
        for (int i = 0; i < 5; i++) { Assert.Equal(cities, state.GetPageRanking(1, new User("Ada"))); }
    }

    [Fact]
    public void ProbabilisticRankingRanksEveryItemWhenNoCountIsLeftToDraw()
    {
        using Game game = new Game(Game.Settings(clipping: 0.6f));
        GameStateInterface state = game.State;
        Assert.Equal(cities.OrderBy(o => o), state.GetPageRanking(1, new User("Ada")).OrderBy(o => o)); // No responses yet
        Game.SendRanking("Bo", 0, Enumerable.Reverse(cities).ToList());
        Game.SendRanking("Cy", 0, cities);
        // Under 0.6 each share of 0.5 is zeroed and only Shanghai's full share stays, yet all five
        // items must still appear.
        Assert.Equal(cities.OrderBy(o => o), state.GetPageRanking(1, new User("Ada")).OrderBy(o => o)); // Clipping zeroes both last places
    }

    [Fact]
    public void BootstrappedRankingOfALoneResponseIsThatResponse()
    {
        using Game game = new Game("{\"responsesPerRound\": 1, \"aggregationMechanism\": \"bootstrapping\", \"bootstrappingSamples\": 3, \"useFlips\": true}");
        GameStateInterface state = game.State;
        User ada = new User("Ada");
        Assert.Empty(state.GetBootstrappedRanking(1, ada)); // No responses to draw from
        List<string> own = Enumerable.Reverse(cities).ToList();
        // The shown ranking differs from the answer, and the result must equal the answer.
        NetworkClient.Send(new Messager.RankingMessage { ranking = own, shownRanking = cities, user = ada, round = 0 });
        // Runs on a worker thread, so that sampling which never ends fails the Wait instead of
        // holding up the test run.
        Task<List<string>> bootstrapped = Task.Run(() => state.GetBootstrappedRanking(1, ada));
        Assert.True(bootstrapped.Wait(5000)); // Drawing only this user's response does not go on for ever
        Assert.Equal(own, bootstrapped.Result);
    }
}
