/*
 * Holds the game's buttons; one call makes Begin, Submit and Undo unclickable, the other makes
 * Submit clickable again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonController : MonoBehaviour
{
    public Button beginButton;
    public Button getStartedButton;
    public Button submitButton;
    public Button undoButton;

    public void DisableAllButtons()
    {
        beginButton.interactable = false;
        submitButton.interactable = false;
        undoButton.interactable = false;
    }

    public void EnableControlButtons()
    {
        submitButton.interactable = true;
    }
}
