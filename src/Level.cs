using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level holds a position and a coin list but has no behaviour of its own.
/// </summary>
public class Level : MonoBehaviour
{
    public Vector3 levelPosition;
    public List<CoinRotate> coins;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
