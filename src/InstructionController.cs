/*
 * Sets the single instruction text above the list for each stage: the example overview, the
 * polled-round summary and the move limit. SetPolledInstructions1 stores the available flips and
 * the flips made for SetPolledInstructions2, so the two are called in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class InstructionController : MonoBehaviour
{

    public TMP_Text topInstructionText;
    public ButtonController buttonController;
    public RectTransform flipChartScrollView;

    int numFlipsAvailable;
    int numFlipsMadeToUserRanking;


    public void Init()
    {

    }

    public void SetOverviewInstructions(){
        string overviewInstructions1 = "When using FlipChart your job is to create the best <b>ranking</b> you can by <b>dragging tiles</b> up and down. Click 'Show Animation' to see an example.";
        topInstructionText.text = overviewInstructions1;
    }

    public void SetOverviewInstructions2(){
        string overviewInstructions2 = "There's a catch: you're only allowed a <b>limited number of moves</b> (as shown in blue) each round.\nThis means you must choose your moves carefully.";
        topInstructionText.text = overviewInstructions2;
    }

    /// <summary>
    /// Stores both counts for SetPolledInstructions2; the text itself shows only the round number
    /// and how many other rankings were combined.
    /// </summary>
    public void SetPolledInstructions1(int round, int responsesToLastRound, List<string> items, int numFlips, int flipsMadeToUserRanking)
    {
        numFlipsAvailable = numFlips;
        numFlipsMadeToUserRanking = flipsMadeToUserRanking;

        string textToDisplay = string.Format( "In <b>Round {0}</b> you created the above ranking.\nWe combined your ranking with <b>{1}</b> other random users' rankings to create a Swarm Ranking.", round, responsesToLastRound);

        topInstructionText.text = textToDisplay;

    }

    /// <summary>
    /// The default of -1 keeps the stored count; any positive value replaces it. With one available
    /// flip the text reads "1 move", otherwise the plural.
    /// </summary>
    public void SetPolledInstructions2(int numMoves = -1)
    {
        if (numMoves > 0)
        {
            numFlipsMadeToUserRanking = numMoves;
        }
        string flipsPlural = numFlipsAvailable.ToString() + " " + (numFlipsAvailable != 1 ? "moves" : "move");
        string flipsMadeUploaded = numFlipsMadeToUserRanking.ToString() + " " + (numFlipsMadeToUserRanking != 1 ? "MOVES" : "MOVE");

        string textToDisplay = "Using no more than <b>" + flipsPlural + "</b>, optimize the\norder of the Swarm Ranking ranking above.";
        topInstructionText.text = textToDisplay;
    }

    public void SetDefaultInstructions(int numFlips)
    {
        string textToDisplay = string.Format("Using no more than <b>{0} moves</b>, optimize the order of this list.", numFlips);

        topInstructionText.text = textToDisplay;
    }

    /// <summary>
    /// Hides or shows the whole instruction object, not just its text.
    /// </summary>
    public void ToggleInstructions(bool show)
    {
        gameObject.SetActive(show);
    }
}
