/*
 * Keeps the stack of list orders a player has produced, starting from the first order, plus the
 * item dropped to reach each one. MaybeAddMove pushes a copy only when the order changes. Undo
 * pops back but never past the first order, so the stack is never empty.
 */
using System.Collections.Generic;
using System.Linq;

public class MoveHistoryLog
{
    List<List<string>> moves = new List<List<string>>();
    List<string> movedItems = new List<string>(); // The item dropped in each move, null where it isn't known

    public MoveHistoryLog(List<string> firstOrder)
    {
        moves.Add(new List<string>(firstOrder));
        movedItems.Add(null);
    }

    public List<string> GetCurrentMove()
    {
        return moves[moves.Count - 1];
    }

    public List<List<string>> GetMoveHistory()
    {
        return moves;
    }

    public void MaybeAddMove(List<string> order, ListElement droppedElement = null)
    {
        if (order.SequenceEqual(GetCurrentMove())) { return; }
        moves.Add(new List<string>(order));
        // Recorded by the element's object name, which HasItemBeenMoved compares against.
        movedItems.Add(droppedElement == null ? null : droppedElement.name);
    }

    public bool CanUndo()
    {
        return moves.Count > 1;
    }

    public List<string> Undo()
    {
        if (CanUndo())
        {
            moves.RemoveAt(moves.Count - 1);
            movedItems.RemoveAt(movedItems.Count - 1);
        }
        return GetCurrentMove();
    }

    public bool HasItemBeenMoved(ListElement element)
    {
        return movedItems.Contains(element.name);
    }
}
