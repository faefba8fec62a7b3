using UnityEngine;

public class CameraZoom : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Scrolling up gives a positive axis value, which shrinks the orthographic size and zooms
        // in; the clamp keeps the size between 4.7 and 10.
        float size = Camera.main.orthographicSize;
        size -= Input.GetAxis("Mouse ScrollWheel") * 4f;
        size = Mathf.Clamp(size, 4.7f, 10f);
        Camera.main.orthographicSize = size;
    }
}
