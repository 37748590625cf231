/*
 * Drives one list of tiles through scripted drags and undos and checks the move counter shown on
 * screen, the tiles' order and the move history after each step. Tests either use the default
 * settings or twoMoves, which caps a round at two changes. Moved gives the order a single drag
 * should produce, so a test can compare it with the tiles after the drag.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The list's rules on a first page, through the tiles' drags as the player makes them.
public class ListControllerTests
{
    /// <summary>
    /// Five objects with a limit of two per round, so a single long drag can go past the limit.
    /// </summary>
    const string twoMoves = "[{\"settings\": {\"text\": \"Rank\", \"objects\": [\"A\", \"B\", \"C\", \"D\", \"E\"], \"flipsPerRound\": [2, 2], \"rankingType\": \"size\"}}]";

    /// <summary>
    /// Copies the list before changing it, so the caller's order stays as it was. The insert index
    /// counts positions after the removal: for A B C D E, from 1 to 2 removes B to give A C D E,
    /// then inserts it at 2 to give A C B D E.
    /// </summary>
    static List<string> Moved(List<string> order, int from, int to)
    {
        List<string> moved = new List<string>(order);
        moved.RemoveAt(from);
        moved.Insert(to, order[from]);
        return moved;
    }

    [Fact]
    public void DropCountsTheFlipsOfTheNewOrderAndLogsIt()
    {
        using Game game = new Game(Game.Settings());
        game.Begin();
        List<string> shown = game.Tiles;
        game.DragTile(1, 2);
        // Moving a tile one step to the right swaps two neighbours, which the screen counts as one
        // flip.
        Assert.Equal(Moved(shown, 1, 2), game.Tiles);
        Assert.Contains("Moves: 1 of 4 flips used", game.Screen);
        Assert.Equal(game.Tiles, game.List.moveHistory.GetCurrentMove());
        // The history's first entry keeps the order from before the drag, and its current move
        // matches the tiles now shown.
        Assert.Equal(shown, game.List.moveHistory.GetMoveHistory()[0]);
    }

    [Fact]
    public void MovePastTheLimitIsPulledBack()
    {
        using Game game = new Game(Game.Settings(), twoMoves);
        game.Begin();
        List<string> shown = game.Tiles;
        // Moving a tile from index 3 to index 1 carries it past two tiles, which uses up both
        // allowed flips.
        game.DragTile(3, 1);
        Assert.Contains("Moves: 2 of 2 flips used", game.Screen);
        game.DragTile(0, 4); // Past the limit once other tiles are out of place
        Assert.Contains("Moves: 2 of 2 flips used", game.Screen);
        // The test does not fix the exact order after the pull back. It only requires that the
        // order stays within the limit and that the history agrees with it.
        Assert.True(ListController.CalculateFlips(shown, game.Tiles) <= 2);
        Assert.Equal(game.Tiles, game.List.moveHistory.GetCurrentMove());
    }

    [Fact]
    public void IllegalMoveRevertsUndoesTheWholeMove()
    {
        using Game game = new Game(Game.Settings(), twoMoves);
        game.Begin();
        game.List.illegalMoveReverts = true;
        List<string> shown = game.Tiles;
        // Carrying the last tile to the front passes four tiles, which is over the limit of two.
        // The tiles return to the shown order and the move leaves nothing to undo.
        game.DragTile(4, 0);
        Assert.Equal(shown, game.Tiles);
        Assert.False(game.List.moveHistory.CanUndo());
    }

    [Fact]
    public void MovesModeCountsTheTilesMovedAndUndoesOneTooMany()
    {
        using Game game = new Game(Game.Settings(useFlips: false), twoMoves);
        game.Begin();
        List<string> shown = game.Tiles;
        // With flips off, the count is of tiles moved rather than places passed. The same tile
        // dragged out and back counts once.
        game.DragTile(0, 1);
        game.DragTile(1, 0); // The same tile again
        Assert.Contains("Moves: 1 of 2 moves used", game.Screen);
        game.DragTile(2, 3);
        List<string> twoMoved = game.Tiles;
        // A third tile would be over the limit of two, so this drag is undone and the order stays
        // as it was after two moves.
        game.DragTile(4, 0);
        Assert.Equal(twoMoved, game.Tiles);
        Assert.Contains("Moves: 2 of 2 moves used", game.Screen);
    }

    [Fact]
    public void UndoGoesBackOneMoveAtATime()
    {
        using Game game = new Game(Game.Settings());
        game.Begin();
        List<string> shown = game.Tiles;
        game.DragTile(0, 1);
        List<string> first = game.Tiles;
        game.DragTile(3, 4);
        // Each undo steps back one drag, and the flip count on screen follows it.
        game.Do("click Undo");
        Assert.Equal(first, game.Tiles);
        Assert.Contains("Moves: 1 of 4 flips used", game.Screen);
        game.Do("click Undo");
        Assert.Equal(shown, game.Tiles);
        Assert.Contains("[Undo] (can't be clicked)", game.Screen);
    }
}
