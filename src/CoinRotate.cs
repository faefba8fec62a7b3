using UnityEngine;

public class CoinRotate : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // This turns 180 degrees per second. Unscaled time keeps the spin speed unchanged while
        // fast-forward sets timeScale to 2.
        transform.Rotate(Vector3.up, 360 * Time.unscaledDeltaTime / 2);
    }
}
