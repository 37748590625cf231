/*
 * Moves a cursor through a queue of target points, one leg at a time. Each call to UpdatePosition
 * first drops the head item once the cursor sits on its end point and its minimum delay has
 * passed, then eases from where the current leg began toward the head's end point. Init must run
 * before the first update so the leg start and its timer are set. When the last item is removed,
 * the animator receives the "Finish Animation" trigger.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CursorTrajectoryItem
{
    public Vector3 endPosition; //In Cursor PosChange Space
    public bool dragging;
    public float speed;
    public float minDelayToEnd;
    public float startTime;

    public CursorTrajectoryItem(Vector3 _endPosition, bool _drag, float _speed, float _minDelayToEnd = 0f)
    {
        endPosition = _endPosition;
        dragging = _drag;
        speed = _speed;
        minDelayToEnd = _minDelayToEnd;
        LogStart();
    }

    public void LogStart()
    {
        startTime = Time.fixedTime;
    }

    public bool IsAfterMinTime()
    {

        // Measured against Time.fixedTime, whereas the leg interpolation in UpdatePosition uses
        // Time.time.
        return (Time.fixedTime) > (startTime + minDelayToEnd);
    }
}

[System.Serializable]
public class CursorTrajectoryQueue
{


    public float speed;
    public List<CursorTrajectoryItem> trajectory;
    public Animator animator;

    private Vector3 lastPosition;
    private float lastStartTime;
    private Vector3 currentPosition;

    public void Init(Vector3 startPosition)
    {
        this.currentPosition = startPosition;
        ResetTrackers();
    }

    public Vector3 UpdatePosition()
    {

        MaybeIncrementTrajectoryGoal();

        if (trajectory.Count == 0) // Don't move at all and leave our current position alone
        {
            return currentPosition;
        }

        float pseudoSpeed = (speed * trajectory[0].speed);
        // Dividing by distance makes each leg take about (distance + 0.1) / (speed * item speed)
        // seconds; e.g. a distance of 1.9 with both speeds at 1 takes 2 seconds.
        pseudoSpeed = pseudoSpeed / ((lastPosition - GetNextPosition()).magnitude + .1f); // Make closer objects farther away

        float interp = Mathf.SmoothStep(0f, 1f, (Time.time - lastStartTime) * pseudoSpeed);
        currentPosition = Vector3.Lerp(lastPosition, GetNextPosition(), interp);

        return currentPosition;
    }

    private void MaybeIncrementTrajectoryGoal()
    {

        // SmoothStep clamps at 1, so Lerp lands exactly on the end point and this equality holds
        // once the leg is complete.
        if (trajectory.Count > 0 && currentPosition == trajectory[0].endPosition && trajectory[0].IsAfterMinTime())
        {
            trajectory.RemoveAt(0);
            ResetTrackers();
            if (trajectory.Count > 0)
            {
                trajectory[0].LogStart();
            }
            else
            {
                animator.SetTrigger("Finish Animation");
            }
        }
    }

    private void ResetTrackers()
    {
        this.lastStartTime = Time.time;
        this.lastPosition = currentPosition;
    }

    private Vector3 GetNextPosition()
    {
        return trajectory[0].endPosition;
    }
    public Vector3 GetCurrentPosition()
    {
        return this.currentPosition;
    }
}
