/*
 * Shows how many responses the round still lacks: each frame it counts the responses to the page
 * after the game state's active page and subtracts them from minResponsesToNextRound. SetActive
 * must supply the state before Update runs.
 */
using TMPro;
using UnityEngine;

public class WaitScreenController : MonoBehaviour
{
    public TMP_Text waitText;
    GameStateInterface gameState;

    public void SetActive(bool active, GameStateInterface state)
    {
        gameState = state;
        gameObject.SetActive(active);
    }

    public void UpdateWaitScreenText(int responsesNeeded, int responsesPerRound)
    {
        waitText.text = string.Format("Waiting for {0} more of the {1} responses this round needs...", responsesNeeded, responsesPerRound);
    }

    void Update()
    {
        int responses = gameState.GetNumResponsesToPage(gameState.activePageID + 1);
        UpdateWaitScreenText(gameState.minResponsesToNextRound - responses, gameState.minResponsesToNextRound);
    }
}
