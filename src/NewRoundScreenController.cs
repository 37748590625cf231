/*
 * Shows the new-round screen by activating its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class NewRoundScreenController : MonoBehaviour
{
   public void ShowNewRound() {
      gameObject.SetActive(true);
   }
}
