/*
 * Plays the example scene the way a participant would, by typed commands, and checks what the
 * screen shows, the tiles' order, the session state and the JSON files saved for the session.
 * Frames and Seconds move the scene forward so timers, animations and incoming rankings have their
 * effect. Rankings from others come through Game.SendRanking, which decides both when a round can
 * go on and which group ranking is shown. The tests cover the tutorial, the timer, the confidence
 * questions, combining rankings, waiting for responses, the end panel, muting and network players.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Mirror;
using UnityEngine;
using Xunit;

// What a participant does, from the start screen to the end panel, as typed commands on the example's scene.
public class PlayTests
{
    /// <summary>
    /// Reads a saved JSON file from the sessions folder, in the subfolder named by the current
    /// session ID.
    /// </summary>
    static JsonNode Saved(Game game, string name) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(game.folder, "sessions", game.State.sessionID, name + ".json")));

    [Fact]
    public void TutorialCursorDemonstratesTheOrderThenBeginOpens()
    {
        using Game game = new Game();
        game.Do("set Name Ada");
        game.Do("click Start");
        Assert.Contains("Round: Example Question", game.Screen);
        Assert.Contains("[Begin] (can't be clicked)", game.Screen);
        game.Do("click Show Animation");
        // The demonstration takes time to play, so the tiles only reach the target order and Begin
        // only becomes clickable after the scene has run for a while.
        game.Seconds(15);
        Assert.Equal(new[] { "One", "Two", "Three", "Four", "Five" }, game.Tiles);
        Assert.Contains("[Begin]\n", game.Screen);
    }

    [Fact]
    public void FirstPageWaitsForGetStartedThenTheTimerRunsAndTilesMove()
    {
        using Game game = new Game();
        game.Begin(getStarted: false);
        Assert.Contains("Question: Q1: Rank these cities by population, largest first", game.Screen);
        Assert.Contains("Instruction: Using no more than 4 moves, optimize the order of this list.", game.Screen);
        Assert.Contains("Progress: Page 1 of 4", game.Screen);
        // Both sides are sorted, so the check is that the tiles hold the page's objects, whatever
        // order they are shown in.
        Assert.Equal(game.State.pageRankings[0].OrderBy(o => o), game.Tiles.OrderBy(o => o));
        // Uses scene.Execute directly so the test can read its refusal. Before Get Started the
        // tiles can't be dragged.
        Assert.Contains("can't be dragged now", game.scene.Execute($"drag {game.Tiles[0]} {game.Tiles[1]}"));
        game.Do("click Get Started");
        game.Seconds(2);
        // The timer starts at Get Started, not when the page opens. After two seconds it shows 43
        // s left.
        Assert.Contains("Time Left: 43 s", game.Screen);
    }

    [Fact]
    public void SubmitSendsTheRankingThenTopAndBottomConfidencesAreSaved()
    {
        using Game game = new Game();
        game.Begin();
        game.DragTile(1, 0);
        List<string> ranking = game.Tiles;
        game.Do("click Submit");
        Assert.Contains($"How confident are you that {ranking[0]} ranks first by population?", game.Screen);
        Assert.Contains($"How confident are you that {ranking[4]} ranks last by population?", game.Screen);
        game.Do("set \"Top Slider\" 0.9");
        game.Do("set \"Bottom Slider\" 0.2");
        game.Do("click Submit Answer");
        // Runs frames so the answer can be sent and the next round can open before the saved files
        // are read.
        game.Frames(100);
        Assert.Contains("Round: Round 2", game.Screen);
        Assert.Equal(ranking, Saved(game, "responses")[0]["finalList"].AsArray().Select(o => (string)o));
        // Rounded to two places, so the comparison does not depend on how a slider's value is
        // stored.
        Assert.Equal(new[] { 0.9, 0.2 }, Saved(game, "confidences")[0]["responses"].AsArray().Select(o => System.Math.Round((double)o, 2)));
    }

    [Fact]
    public void TopQuestionIsAskedFromTheSecondRound()
    {
        using Game game = new Game(Game.Settings("top"));
        game.Begin();
        game.Do("click Submit");
        Assert.Contains("Round: Round 2", game.Screen); // No follow-up question in the first round
        game.Do("click Show Group Ranking");
        game.Seconds(5);
        game.Do("click Get Started");
        game.Do("click Submit");
        Assert.Contains("ranks first by population?", game.Screen);
        // With the "top" setting, only the question about first place is asked.
        Assert.DoesNotContain("ranks last", game.Screen);
    }

    [Fact]
    public void ScaledRankingKnobsStayBetweenTheirNeighbours()
    {
        using Game game = new Game(Game.Settings("scaledRanking"));
        game.Begin();
        game.Do("click Submit");
        Assert.Contains("Knob1: knob at 1.0 (fixed)", game.Screen);
        // Knob1 is fixed at 1.0. Knob3 is dragged to the fourth tile, at 4.0.
        game.Do($"drag Knob3 {game.Tiles[3]}");
        // Knob2 is aimed at the fifth tile but can't pass its neighbour Knob3, so it stops at 4.0.
        game.Do($"drag Knob2 {game.Tiles[4]}");
        Assert.Contains("Knob2: knob at 4.0", game.Screen);
        game.Do("click Submit Answer");
        Assert.Equal(new[] { 1.0, 4, 4, 4, 5 }, Saved(game, "confidences")[0]["responses"].AsArray().Select(o => System.Math.Round((double)o, 2)));
    }

    [Fact]
    public void RankingIsSubmittedWhenTheTimerRunsOut()
    {
        using Game game = new Game();
        game.Begin();
        // At 44 s nothing has been sent yet. Two more seconds pass the time limit, and the ranking
        // is sent without a click.
        game.Seconds(44);
        Assert.Equal(0, game.State.responsesReceivedToPage[0]);
        game.Seconds(2);
        Assert.Equal(1, game.State.responsesReceivedToPage[0]);
        Assert.Contains("ranks first by population?", game.Screen);
    }

    [Fact]
    public void LaterRoundShowsOwnRankingThenTheCursorDragsInTheGroupRanking()
    {
        using Game game = new Game(Game.Settings(clipping: 0.4f));
        game.Begin();
        List<string> own = game.Tiles;
        List<string> others = Enumerable.Reverse(own).ToList();
        // Two others send the reverse of this player's order, so they outnumber the player's own
        // ranking two to one.
        Game.SendRanking("Bo", 0, others);
        Game.SendRanking("Cy", 0, others);
        game.Do("click Submit");
        // Right after submitting, the player still sees their own order. The group ranking only
        // appears once the cursor drags it in.
        Assert.Equal(own, game.Tiles);
        Assert.Contains("We combined your ranking with 2 other random users' rankings", game.Screen);
        Assert.Contains("New Round: A new round begins!", game.Screen);
        game.Do("click Show Group Ranking");
        // Get Started stays blocked while the cursor rearranges the tiles.
        Assert.Contains("[Get Started] (can't be clicked)", game.Screen);
        game.Seconds(40);
        // After 40 s the tiles show the other two rankings' order.
        Assert.Equal(others, game.Tiles);
        game.Do("click Get Started");
        Assert.Contains("Moves: 0 of 3 flips used", game.Screen);
        Assert.Contains("[Submit]", game.Screen);
    }

    [Fact]
    public void LoneParticipantWaitsForTheResponsesARoundNeeds()
    {
        using Game game = new Game(Game.Settings(responsesPerRound: 2));
        game.Begin();
        game.Do("click Submit");
        // With two responses needed per round, the player's own submission counts as one, and the
        // round waits for one more.
        Assert.Contains("Waiting: Waiting for 1 more of the 2 responses this round needs...", game.Screen);
        Game.SendRanking("Bo", 0, game.Tiles);
        // A few frames give the incoming ranking time to arrive and the next round time to open.
        game.Frames(3);
        Assert.DoesNotContain("Waiting", game.Screen);
        Assert.Contains("Round: Round 2", game.Screen);
    }

    [Fact]
    public void EndPanelFollowsTheLastPage()
    {
        using Game game = new Game(Game.Settings());
        game.Begin();
        for (int page = 0; page < 4; page++)
        {
            // Pages 1 and 3 begin with the group ranking, which has to play before Get Started.
            // Page 0 was already started by Begin, so only page 2 needs just a click.
            if (page % 2 == 1)
            {
                game.Do("click Show Group Ranking");
                game.Seconds(5);
                game.Do("click Get Started");
            }
            else if (page > 0) { game.Do("click Get Started"); }
            Assert.Contains($"Progress: Page {page + 1} of 4", game.Screen);
            game.Do("click Submit");
        }
        // After the fourth submit, the end panel replaces the question view.
        Assert.Contains("Thanks: Thank you! The session is over.", game.Screen);
        Assert.DoesNotContain("Question:", game.Screen);
    }

    [Fact]
    public void MuteButtonMutesAndUnmutes()
    {
        using Game game = new Game();
        // Gets the scene's audio source so the test can check the mute flag directly, as well as
        // the button's label.
        AudioSource audio = GameObject.Find("Audio Source").GetComponent<AudioSource>();
        game.Do("click Mute");
        Assert.True(audio.mute);
        Assert.Contains("[Mute] sound off", game.Screen);
        game.Do("click Mute");
        Assert.False(audio.mute);
    }

    [Fact]
    public void AnotherParticipantsPlayerDoesNotTakeTheChartsPlayer()
    {
        using Game game = new Game();
        // A second connection's player is added on the server before the game begins, to check
        // that it does not take over the chart.
        game.scene.network.OnServerAddPlayer(new NetworkConnectionToClient { connectionId = 1 });
        game.Begin();
        // The chart keeps the local client's player, not the one added for connection 1.
        Assert.Same(NetworkClient.localPlayer.GetComponent<Player>(), game.scene.flipChart.player);
    }
}
