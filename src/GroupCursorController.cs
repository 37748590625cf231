/*
 * Scripts an on-screen cursor that acts out the reordering of a list of UI tiles with simulated
 * drags. A reorder call plans the moves and turns each one into a series of waypoints that it
 * appends to trajectoryQueue. Update then moves the cursor along that queue every frame. Whenever
 * the dragging flag of the head waypoint changes, it raycasts under the cursor and sends pointer
 * and drag events to the tile it found, so the tiles react as if dragged by hand. Once the queue
 * drains, an optional button is made interactable, and SetMode picks between an arrow-style mouse
 * cursor and a gantry sprite, which also changes the waypoints generated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using TMPro;


public class GroupCursorController : MonoBehaviour
{   
    /// <summary>
    /// Chooses the greedy flip-based planner in ReorderListV2 over the left-to-right planner in
    /// ReorderList.
    /// </summary>
    public bool useV2Order = true;
    public Vector3 offset;
    public Vector3 restPosition;
    public Vector3 gantryDraggingOffset;

    public CursorMode mode;

    /// <summary>
    /// Pending waypoints; index 0 is the one the cursor is heading to, and an empty list means the
    /// demonstration has finished.
    /// </summary>
    public CursorTrajectoryQueue trajectoryQueue = new CursorTrajectoryQueue();
    public float ballisticSpeed = 10f;
    public float fineSpeed = 2f;
    
    public float restTime = 0.5f;
    /// <summary>
    /// Radius of the random miss added to ballistic targets in mouse mode; a following fine-speed
    /// step lands exactly on the target.
    /// </summary>
    public float ballisticError = 3f;

    private Button enableOnFinishButton;

    Animator animator;

    [SerializeField]
    private bool isDragging;
    /// <summary>
    /// Tile that receives the simulated events; it keeps its value from one drag to the next unless
    /// a raycast picks a new tile.
    /// </summary>
    private GameObject draggingObject;
    private GameObject cursor;
    public GraphicRaycaster graphicRaycaster;


    public Sprite gantrySprite;
    public Sprite cursorSprite;
    
    // Start is called before the first frame update
    void Start()
    {
        // GetComponentInChildren checks this object before its children, so the first Image found
        // becomes the cursor that is moved and restyled.
        cursor = (GetComponentInChildren<Image>()).gameObject;
        trajectoryQueue.Init(restPosition);
    }

    // Update is called once per frame
    void Update()
    {
        MoveAlongTrajectory();
        
        MaybeSetButtonActive();
    }

    private void MaybeSetButtonActive() {
        // Runs every frame, so the button becomes interactable as soon as the last waypoint is
        // consumed.
        if (enableOnFinishButton != null && trajectoryQueue.trajectory.Count == 0) {
            enableOnFinishButton.interactable = true;
        }
    }

    public void SetMode(CursorMode _mode) {
        mode = _mode;
        if (mode == CursorMode.mouse) {
            // A top-left pivot places the sprite's top-left corner on each waypoint.
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            cursor.GetComponent<RectTransform>().localScale = 0.6f * Vector3.one;
            cursor.GetComponent<Image>().sprite = cursorSprite;
        }
        if (mode == CursorMode.gantry) {
            // A left-middle pivot, with the gantry sprite drawn at three times the mouse scale.
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
            cursor.GetComponent<RectTransform>().localScale = 1.8f * Vector3.one;
            cursor.GetComponent<Image>().sprite = gantrySprite;
        }
    }
    

    // offset is for the demonstrative arrow
    public async void DemonstrateReorder(List<ListElement> listElements, List<string> oldOrder, List<string> newOrder, Button _enableOnFinishButton = null, Animator _animator=null) {
        animator = _animator;

        ReorderList(listElements, oldOrder, newOrder, _enableOnFinishButton, animator, 2.5f);
    }
    
    /// <summary>
    /// Plans by repeatedly moving the one mismatched item whose move leaves the fewest flips,
    /// replaying each chosen move on a copy of oldOrder until it equals desiredOrder. Every move is
    /// queued after an opening wait of startDelay at restPosition and before a final return there.
    /// </summary>
    public void ReorderListV2(List<ListElement> listElements, List<string> oldOrder, List<string> desiredOrder, Button _enableOnFinishButton = null, Animator _animator=null,  float startDelay = 1f) {

        enableOnFinishButton = _enableOnFinishButton;
        
        trajectoryQueue.animator = _animator;
        
        var debugMessage = "REORDERING: \n\n OLD: \n";
        foreach (var item in oldOrder) {
            debugMessage += item + "\n";
        }
        debugMessage += "\nDESIRED NEW: \n";
        foreach (var item in desiredOrder) {
            debugMessage += item + "\n";
        }
        
        Debug.Log(debugMessage);
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        // Works on a copy so the planner can change the order without touching the caller's list.
        var tempList = new List<string>();
        foreach (var item in oldOrder) {
            tempList.Add(item);
        }
        
        // Find the best movement to perform based on flip counting

        var proposedOrder = new List<string>();
        var currentOrder = tempList;
        var costs = new List<int>();

        while (!Enumerable.SequenceEqual(currentOrder, desiredOrder)) {

            var currentFlips = ListController.CalculateFlips(currentOrder, desiredOrder);
            // Starting one above the current count lets a move that keeps the count unchanged
            // still be chosen; because the comparison is strict, the first of several equal
            // candidates wins.
            var bestFlips = currentFlips+1;

            string bestItemToMove = "";
            
            for (int i = 0; i < currentOrder.Count; i++) {
            
                if (currentOrder[i] != desiredOrder[i]) {
                    // we have a mismatch, try a move
                    proposedOrder.Clear();
                    foreach (var item in currentOrder) { proposedOrder.Add(item); }
                    proposedOrder.Remove(currentOrder[i]);
                    // Simulates taking the item out and reinserting it at the index it holds in
                    // desiredOrder.
                    proposedOrder.Insert(desiredOrder.IndexOf(currentOrder[i]), currentOrder[i]);
                    var flips = ListController.CalculateFlips(proposedOrder, desiredOrder);
                    costs.Add(flips);
                    if (flips < bestFlips) {
                        bestItemToMove = currentOrder[i];
                        bestFlips = flips;
                    }
                    Debug.Log($"Proposed move: {currentOrder} -> {proposedOrder}, {currentFlips}, {flips}");
                }                
            }
            
            
            var indexInList = currentOrder.FindIndex(o => o == bestItemToMove);
            var indexInDesired = desiredOrder.FindIndex(o => o == bestItemToMove);

            // listElements is indexed by slot, so the cursor travels from the slot the item
            // occupies now to the slot it should end in.
            var worldFrom = listElements[indexInList].transform.position + offset;
            var worldTo = listElements[indexInDesired].transform.position + offset;
            AddMovements(worldFrom, worldTo);

            // Applies the chosen move to the working order so the next pass sees the updated
            // state.
            currentOrder.Remove(bestItemToMove);
            currentOrder.Insert(desiredOrder.IndexOf(bestItemToMove), bestItemToMove);
            Debug.Log("done 1");
 
            
        }
        
        
        // End the trajectory loop by resting at the end.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));
        Debug.Log("End");
    }
    
    // offset is for the demonstrative arrow
    public void ReorderList(List<ListElement> listElements, List<string> oldOrder, List<string> desiredOrder, Button _enableOnFinishButton = null, Animator _animator=null,  float startDelay = 1.0f) {

        // When useV2Order is false, falls through to a left-to-right planner that pulls the item
        // belonging in each slot from wherever it currently sits.
        if (useV2Order) {
            ReorderListV2(listElements, oldOrder, desiredOrder, _enableOnFinishButton, _animator, startDelay);
            return;
        }
        
        enableOnFinishButton = _enableOnFinishButton;
        
        trajectoryQueue.animator = _animator;
        
        var debugMessage = "REORDERING: \n\n OLD: \n";
        foreach (var item in oldOrder) {
            debugMessage += item + "\n";
        }
        debugMessage += "\nDESIRED NEW: \n";
        foreach (var item in desiredOrder) {
            debugMessage += item + "\n";
        }
        
        Debug.Log(debugMessage);
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        var tempList = new List<string>();
        foreach (var item in oldOrder) {
            tempList.Add(item);
        }
        
        // Find the best movement to perform
        for (int i = 0; i < desiredOrder.Count; i++) {
            // Example: old [A,B,C] and desired [C,A,B]; at i=0 C is found at index 2, so one move
            // from slot 2 to slot 0 gives [C,A,B], and the later slots already match.
            var indexInList = tempList.FindIndex(o => o == desiredOrder[i]);
            if (indexInList != i) {
                var worldFrom = listElements[indexInList].transform.position + offset;
                var worldTo = listElements[i].transform.position + offset;
                AddMovements(worldFrom, worldTo);
                tempList.RemoveAt(indexInList);
                tempList.Insert(i, desiredOrder[i]);
            }
        }
        
        // End the trajectory loop by resting at the end.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));
        
    }

    /// <summary>
    /// Mouse mode misses by a random point within ballisticError; gantry mode always uses the fixed
    /// gantryDraggingOffset.
    /// </summary>
    private Vector3 GetInitialError() {
        if (mode == CursorMode.mouse) {
            return Random.insideUnitSphere * ballisticError;
        }
        else return gantryDraggingOffset;
    }
    
    /// <summary>
    /// Turns one move into a drag gesture: a fast approach near the start, a fine correction, a
    /// press held for restTime, fast dragged travel near the end, a fine correction, then a release
    /// held for restTime. Gantry mode adds a dragged step off the start after the press and an
    /// undragged step off the end after the release.
    /// </summary>
    private void AddMovements(Vector3 startPosition, Vector3 endPosition) {
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), false, ballisticSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, false, fineSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, true, fineSpeed, restTime));
        if (mode == CursorMode.gantry) {
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), true, fineSpeed));
        }
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), true, ballisticSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, true, fineSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, false, fineSpeed, restTime));
        if (mode == CursorMode.gantry) {
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), false, fineSpeed));
        }
        
        
        
    }

    /// <summary>
    /// Compares the head waypoint's dragging flag with isDragging: a rising edge raycasts and sends
    /// enter, down and beginDrag; a falling edge sends up and endDrag; otherwise a drag event goes
    /// out every frame while dragging.
    /// </summary>
    public void MoveAlongTrajectory() {
        cursor.transform.position = trajectoryQueue.UpdatePosition();

        if (trajectoryQueue.trajectory.Count > 0 && trajectoryQueue.trajectory[0].dragging && !isDragging) {
            // check for hit
            
            // create pointer event data
            
            var results = new List<RaycastResult>();
            var ptd = GetPointerEventData(true);
            
            graphicRaycaster.Raycast(ptd, results);
            
            // Hits are scanned only when more than one comes back, and the last hit whose parent
            // is tagged Tile becomes the dragged object.
            if (results.Count > 1) {
                
                var hitNames = $"List of {results.Count} Hits: ";
                foreach (var result in results) {
                    hitNames += "\n" + result.gameObject.name;
                    if (result.gameObject.transform.parent.tag == "Tile") {
                        draggingObject = result.gameObject.transform.parent.gameObject;
                    }
                }
            } 
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.beginDragHandler);

            isDragging = true;
            Debug.Log("Dragging!");
        } else if (trajectoryQueue.trajectory.Count > 0 && !trajectoryQueue.trajectory[0].dragging && isDragging) {
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.endDragHandler);
            isDragging = false;
        } else if (isDragging) {
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.dragHandler);
            
        }
    }

    /// <summary>
    /// Each call builds a fresh event. With screenPosition true, the cursor's world position is
    /// projected through Camera.main; otherwise it is used directly as the screen position.
    /// </summary>
    PointerEventData GetPointerEventData(bool screenPosition = false) {         
        PointerEventData pointerData = new PointerEventData (EventSystem.current);         

        if (screenPosition) {
            pointerData.position = Camera.main.WorldToScreenPoint(cursor.transform.position);
        } else {
            pointerData.position = cursor.transform.position;
        }
        
        return pointerData;     
    }
    
}
