/*
 * Toggles mute on an AudioSource on each click, recolours the label and bell icon, and shows or
 * hides a cross to match. It starts unmuted, because muted defaults to false and Start syncs the
 * display.
 */
using System.Security.Cryptography.X509Certificates;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour, IPointerClickHandler
{
    public TMP_Text text;
    public Image bell;
    public Image cross;

    public AudioSource audioSource;
    public Color mutedColor;
    public Color unmutedColor;
    
    private bool muted;

    void Start() {
        UpdateDisplay();
    }

    public void OnPointerClick(PointerEventData eventData) {
        muted = !muted;

        UpdateDisplay();
    }

    void UpdateDisplay() {
        if (muted) {
            text.color = mutedColor;
            bell.color = mutedColor;
            cross.gameObject.SetActive(true);
            audioSource.mute = true;
        }
        else {
            text.color = unmutedColor;
            bell.color = unmutedColor;
            cross.gameObject.SetActive(false);
            audioSource.mute = false;
        }
    }
}
