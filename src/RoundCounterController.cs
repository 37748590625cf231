/*
 * Shows a one-based round label on both a front and a back text, so index 0 reads Round 1; Init
 * puts round 0 on both.
 */
using TMPro;
using UnityEngine;

public class RoundCounterController : MonoBehaviour
{
    public TMP_Text backText;
    public TMP_Text frontText;

    public void Init()
    {
        SetBackText(0);
        SetFrontText(0);
    }

    public void SetBackText(int round)
    {
        backText.text = string.Format("Round {0}", round + 1);
    }

    public void SetFrontText(int round)
    {
        frontText.text = string.Format("Round {0}", round + 1);
    }
}
