/*
 * StartGame shows the flip chart, initializes it with a new User named from the input field, calls
 * LoadStart, then hides this start screen.
 */
using TMPro;
using UnityEngine;

public class StartScreenController : MonoBehaviour
{
    public TMP_InputField nameInput;
    public FlipChartController flipChart;

    public void StartGame()
    {
        flipChart.gameObject.SetActive(true);
        flipChart.Init(new User(nameInput.text));
        flipChart.LoadStart();
        gameObject.SetActive(false);
    }
}
