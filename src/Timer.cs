using UnityEngine;

public class Timer
{
    // when timer started
    // number of seconds the timer should run
    float startTime;
    float numSeconds;

    public Timer(float _seconds)
    {
        startTime = Time.time;
        numSeconds = _seconds;
    }

    public float GetPercentComplete()
    {
        return (Time.time - startTime) / numSeconds;
    }

    public bool IsFinished()
    {
        return Time.time - startTime > numSeconds;
    }
}
