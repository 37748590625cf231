/*
 * Shows how much of the flip or move allowance is used; Init sets the allowance and wording and
 * redraws at zero, e.g. 0 of 4 flips used.
 */
using TMPro;
using UnityEngine;

public class CounterController : MonoBehaviour
{
    public TMP_Text counterText;
    public int maxFlips;
    bool useFlips;

    public void Init(int flips, bool useFlipsNotMoves)
    {
        maxFlips = flips;
        useFlips = useFlipsNotMoves;
        RedrawFlips(0);
    }

    public void RedrawFlips(int numFlips)
    {
        counterText.text = string.Format("{0} of {1} {2} used", numFlips, maxFlips, useFlips ? "flips" : "moves");
    }
}
