/*
 * Puts the object's rotation back to identity while keeping its current world position.
 */
using UnityEngine;

public class GlassPaneController : MonoBehaviour
{
    public void ResetView()
    {
        this.transform.SetPositionAndRotation(this.transform.position, Quaternion.identity);
        this.transform.rotation.Set(0f, 0f, 0f, 1f);
    }
}
