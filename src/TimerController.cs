/*
 * Counts a number of seconds down for the timer text, shown as whole seconds rounded up. Pausing
 * stores the seconds left, and resuming starts a new Timer over them. IsFinished is true only
 * while running and unpaused, once the current Timer finishes.
 */
using TMPro;
using UnityEngine;

public class TimerController : MonoBehaviour
{
    public TMP_Text timerText;
    Timer timer;
    float seconds; // The seconds the running timer counts, or those left while paused
    bool running;
    bool paused;

    public void Init(float numSeconds, bool startPaused = false)
    {
        seconds = numSeconds;
        timer = new Timer(numSeconds);
        running = true;
        paused = startPaused;
        UpdateDisplay();
    }

    public bool IsFinished()
    {
        return running && !paused && timer.IsFinished();
    }

    public void Stop()
    {
        running = false;
    }

    public void Pause(bool pause)
    {
        if (timer == null || pause == paused) { return; }
        if (pause) { seconds = SecondsLeft(); }
        else { timer = new Timer(seconds); }
        paused = pause;
    }

    float SecondsLeft()
    {
        // With seconds = 30 and GetPercentComplete() at 0.4, 30 × 0.6 = 18 seconds are left.
        return paused ? seconds : Mathf.Max(0f, seconds * (1f - timer.GetPercentComplete()));
    }

    public void UpdateDisplay()
    {
        timerText.text = string.Format("{0} s", (int)System.Math.Ceiling(SecondsLeft()));
    }

    void Update()
    {
        if (running && !paused) { UpdateDisplay(); }
    }
}
