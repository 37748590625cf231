/*
 * Keeps the rankable list of tile elements and enforces its per-round limit. The limit is measured
 * either as flips from the round's starting order or as the number of moved tiles. A drop only
 * sets a flag; the next Update then logs the move in MoveHistoryLog, checks the limit and either
 * shifts the dropped tile back or undoes the move. Init or LoadNewList rebuilds the tiles and
 * resets the starting order and history.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ListController : MonoBehaviour
{
    List<ListElement> listElements;
    List<string> originalOrder;
    List<string> currentOrder;
    /// <summary>
    /// Set by a drop or a submission and handled in the next Update, once the hierarchy shows the
    /// new order.
    /// </summary>
    bool logMoveNextFrame = false;
    public Button undoButton;
    public ListElement listElementPrefab;
    public bool illegalMoveReverts;
    bool useFlips;
    public bool enforceFlipLimit;
    public CounterController counter;
    ListElement lastDroppedElement;
    public MoveHistoryLog moveHistory;
    /// <summary>
    /// Frames left in which rank labels change without animation; Update counts it down to zero.
    /// </summary>
    public int framesToNotAnimate;

    public void Init(List<string> objects, bool showPoints, bool useFlipsNotMoves)
    {
        useFlips = useFlipsNotMoves;
      
        ListElementSettings elementSettings = new ListElementSettings(showPoints, useFlipsNotMoves);
        DestroyAllChildren();
        CreateListElements(objects, elementSettings);
    }

    private void DestroyAllChildren()
    {
        foreach(ListElement ch in transform.GetComponentsInChildren<ListElement>())
        {
            Destroy(ch.gameObject);
        }
    }

    /// <summary>
    /// Elements are ranked from 1. The given list becomes both the starting order for flip counting
    /// and the first entry of a fresh move history.
    /// </summary>
    private void CreateListElements(List<string> itemNames, ListElementSettings settings)
    {
        listElements = new List<ListElement>();
        for(int i = 0; i < itemNames.Count; i ++)
        {
            ListElement newElement = Instantiate<ListElement>(listElementPrefab, transform);
            newElement.Init(itemNames[i], i + 1, settings);
            listElements.Add(newElement);
        }
        originalOrder = itemNames;
        currentOrder = itemNames;

        moveHistory = new MoveHistoryLog(originalOrder);
    }

    /// <summary>
    /// Clears the old tiles and rebuilds from the given items, which also resets the starting order
    /// and move history.
    /// </summary>
    public void LoadNewList(List<string> currentItems, bool showPoints)
    {
        DestroyAllChildren();

        foreach(ListElement listElem in listElements)
        {
            Destroy(listElem.gameObject);
        }
        listElements.Clear();
        ListElementSettings elementSettings;
        
        elementSettings = new ListElementSettings(showPoints, useFlips);

        CreateListElements(currentItems, elementSettings);

    }

    /// <summary>
    /// In flips mode without illegalMoveReverts, excess flips are removed by shifting the dropped
    /// tile back before the move is logged. With it set, the move is logged first and undone if
    /// over the limit. Moves mode logs the dropped element so moved tiles can be tracked, and
    /// undoes the move if it breaks the limit.
    /// </summary>
    private void MaybeLogMove()
    {
        if(logMoveNextFrame)
        {
            logMoveNextFrame = false;
            UpdateLabels();

            if (useFlips)
            {
                int numFlips = UpdateFlipCount();

			    if (!illegalMoveReverts)
                {
                    MaybeRevertFlips(numFlips);
                    moveHistory.MaybeAddMove(currentOrder);


                }
                else
                {
                    moveHistory.MaybeAddMove(currentOrder);

					if (IsIllegalState())
					{
						Undo();
					}
				}
            }
            else
            {
                moveHistory.MaybeAddMove(GetCurrentOrder(), lastDroppedElement);
                UpdateLabels();
                if (IsIllegalState())
                {
                    Undo();
                }

                UpdateLabels();
                UpdateMoveCount();


            }
            undoButton.interactable = moveHistory.CanUndo();
        }
    }

    public void MaybeRevertFlips(int numFlips)
    {
        if(enforceFlipLimit)
        {
            RevertFlips(numFlips);
        }
    }

    public void LogMoveNextFrame(ReorderableList.ReorderableListEventStruct s)
    {
        lastDroppedElement = s.DroppedObject.GetComponent<ListElement>();
        logMoveNextFrame = true;
    }

    public void LogMoveNextFrame(ListElement droppedListElement)
    {
        lastDroppedElement = droppedListElement;
        logMoveNextFrame = true;
    }

    public void LogMoveNextFrame()
    {
        logMoveNextFrame = true;
    }

    public void SetNoFlipFrames(int n)
    {
        this.framesToNotAnimate = n;
        Debug.Log("No flip: " );
    }


    /// <summary>
    /// Ranks follow the child order in the hierarchy, so a tile's label always matches its place on
    /// screen.
    /// </summary>
    public void UpdateLabels()
    {
        
        int i = 1;

        foreach (ListElement elem in GetComponentsInChildren<ListElement>())
        {
            elem.UpdateRank(i, animate:framesToNotAnimate == 0);
            i ++;
        }

        if(!useFlips)
        {
            foreach (ListElement elem in listElements)
            {
                elem.hasBeenMoved = moveHistory.HasItemBeenMoved(elem);

            }
        }
    }

    /// <summary>
    /// currentOrder is refreshed from the hierarchy each frame after any pending move has been
    /// handled.
    /// </summary>
    void Update()
    {
        MaybeLogMove();
        currentOrder = GetComponentsInChildren<ListElement>().ToList().Select(o => o.name).ToList();
        if (framesToNotAnimate > 0)
        {
            framesToNotAnimate--;
        }

    }

    private int CalculateCurrentFlips()
    {
        return CalculateFlips(originalOrder, currentOrder);
    }

    /// <summary>
    /// For each item of order1, adds how many places further down it sits in order2; moves upward
    /// add nothing. For [A,B,C] against [C,A,B], A and B each sit one place lower and C adds
    /// nothing, giving 2. Items missing from order2 add nothing.
    /// </summary>
    public static int CalculateFlips(List<string> order1, List<string> order2)
    {
        int numFlips = 0;
        for (int i = 0; i < order1.Count; i++)
        {
            int indexInCurrentOrder = order2.FindIndex(o => o == order1[i]);
            
            if (indexInCurrentOrder > i)
            {
                numFlips += indexInCurrentOrder - i;
            }
        }
        return numFlips;
    }

    /// <summary>
    /// While dragging, moves mode counts the tile being dragged as one extra move before it is
    /// dropped.
    /// </summary>
    public int UpdateFlipCount(bool dragging = false)
    {
        if(useFlips)
        {
            
            currentOrder = GetCurrentOrder();
            int numFlips = CalculateCurrentFlips();

            counter.RedrawFlips(numFlips);
            return numFlips;
        }
        else
        {
            
            return UpdateMoveCount(dragging);
        }
    }

    public int UpdateMoveCount(bool dragging = false )
    {
        int numMoves = GetMoveCount() + (dragging ? 1 : 0);

        counter.RedrawFlips(numMoves);
        return numMoves;
    }

    public int GetMoveCount()
    {
        int movesCount = 0;
        foreach(ListElement elem in listElements)
        {
            if(elem.hasBeenMoved)
            {
                movesCount ++;
            }
        }
        return movesCount;
    }

    /// <summary>
    /// Shifts the last dropped tile back by the excess, then recounts and repeats until the count
    /// is within the limit.
    /// </summary>
    private void RevertFlips(int numFlips)
    {
        int exceededFlipsBy = numFlips - counter.maxFlips;

        if (exceededFlipsBy > 0)
        {
            RevertIllegalMove(exceededFlipsBy);
            RevertFlips(CalculateCurrentFlips());
        }
    }

    /// <summary>
    /// Always false while the limit is lifted, as during the round-transition animation.
    /// </summary>
    public bool IsIllegalState()
    {
        if (!enforceFlipLimit)
        {
            return false;
        }
        if (useFlips)
        {
            currentOrder = GetCurrentOrder();
            return CalculateCurrentFlips() > counter.maxFlips;
        }
        else
        {
            return GetMoveCount() > counter.maxFlips;
        }

    }

    /// <summary>
    /// The tile is shifted back toward where it sat in the last logged order. For a tile logged at
    /// index 1, dropped at 6, with an excess of 2, it goes to index 4.
    /// </summary>
    private void RevertIllegalMove(int exceededFlipsBy)
    {
        int originalPosition = moveHistory.GetCurrentMove().FindIndex(o => o == lastDroppedElement.name);
        int currentPosition = currentOrder.FindIndex(o => o == lastDroppedElement.name);
        
        Debug.LogFormat("Original location: {0}, Current Location: {1}", originalPosition, currentPosition);

        int newIndex = currentPosition > originalPosition ? currentPosition - exceededFlipsBy : currentPosition + exceededFlipsBy;
        lastDroppedElement.gameObject.transform.SetSiblingIndex(newIndex);
		UpdateLabels();
        UpdateFlipCount();
    }

    public void AnimateNewRound(float baseDelay, float delayPerElement, float delayToEnd, float speed)
    {
        int numFlipped = 0;
        string lastElementFlipped = "";

        
        foreach(ListElement el in listElements)
        {
        }

        ScrollRect scrollRect = GetComponentInParent<ScrollRect>();

        RectTransform viewPortSizeDelta = transform.parent.GetComponent<RectTransform>();
        RectTransform listSizeDelta = GetComponent<RectTransform>();

        if (numFlipped > 0)
        {
            if (listSizeDelta.rect.height > viewPortSizeDelta.rect.height)
            {
                int indexOfLowestHighestFlippedItemNeedingAnimation = listElements.FindIndex(o => o.name == lastElementFlipped);
                Debug.Log("todo: animate scrollbar");
            }
        }
    }

    /// <summary>
    /// Counts positions whose item differs from the starting order, so swapping two neighbours
    /// counts 2; both orders are indexed in step.
    /// </summary>
    public int CalculateNumToFlip()
    {
        currentOrder = GetCurrentOrder();

        int numFlips = 0;
        for (int i = 0; i < currentOrder.Count; i++)
        {
            if (currentOrder[i] != originalOrder[i]) numFlips++;
        }
        return numFlips;
    }

    /// <summary>
    /// Restores the previous logged order by placing each named tile at its index, then refreshes
    /// labels and the counter.
    /// </summary>
    public void Undo()
    {
        List<string> newOrder = moveHistory.Undo();

        undoButton.interactable = moveHistory.CanUndo();

        for (int i = 0; i < newOrder.Count; i ++)
        {
            ListElement elem = listElements.Find(o => o.name == newOrder[i]);
            elem.transform.SetSiblingIndex(i);
        }
        currentOrder = newOrder;
        UpdateLabels();
        UpdateFlipCount();
    }

    /// <summary>
    /// Items are identified by their GameObject names, in hierarchy order.
    /// </summary>
    public List<string> GetCurrentOrder() 
    {
        return GetComponentsInChildren<ListElement>().Select(o => o.name).ToList();
    }

    public List<ListElement> GetListElements(){
        return listElements;
    }
}
