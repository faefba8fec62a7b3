/*
 * Animates the player for each command GameManager issues and reports back when done. Move and
 * Rotate each record a start and a target and set a flag; Update advances the matching timer each
 * frame until it reaches 1, and the coroutine waiting on that flag then calls manager.NextStep to
 * run the next command. Touching a coin removes it from the manager's coins list and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public GameManager manager;

    private float moveT;
    private bool isMoving;
    private Vector3 startPos;
    private Vector3 finishPos;

    private float rotateT;
    private bool isRotating;
    private int rotateDir;
    private float startRotation;

    // Start is called before the first frame update
    void Start()
    {
        // The manager is found by the GameController tag because the player is created from a
        // prefab at runtime.
        manager = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (isMoving)
        {
            // At 1.4 per second a move lasts about 0.71 seconds at normal speed; Vector3.Lerp
            // clamps at the end point, and the sine adds a hop peaking 0.5 units high at moveT
            // 0.5.
            moveT += Time.deltaTime * 1.4f;
            Vector3 pos = Vector3.Lerp(startPos, finishPos, moveT);
            pos.y += Mathf.Abs(Mathf.Sin(Mathf.Clamp(moveT, 0, 1f) * Mathf.PI) * 0.5f);
            transform.position = pos;
            if (moveT >= 1.0f)
                isMoving = false;
        }

        if (isRotating)
        {
            // A turn lasts 0.5 seconds and sweeps 90 degrees, negative for left (dir -1) and
            // positive for right.
            rotateT += Time.deltaTime * 2f;
            Vector3 rot = new Vector3(0, Mathf.Lerp(startRotation, startRotation + 90 * rotateDir, rotateT), 0);
            transform.eulerAngles = rot;
            if (rotateT >= 1f)
                isRotating = false;
        }
    }

    public void Move()
    {
        StartCoroutine(MoveEnumerator());
    }

    IEnumerator MoveEnumerator()
    {
        // A downward ray from one unit ahead tests for ground; with no hit, the player hops in
        // place instead of leaving the map.
        if (!Physics.Raycast(transform.position + transform.forward, transform.TransformDirection(Vector3.down), out RaycastHit hit, Mathf.Infinity))
        {
            finishPos = transform.position;
        }
        else
            finishPos = transform.position + transform.forward * 1.0f;

        startPos = transform.position;

        moveT = 0;
        isMoving = true;

        yield return new WaitUntil(() => !isMoving);

        manager.NextStep();
    }

    public void Rotate(int dir)
    {
        rotateDir = dir;
        StartCoroutine(RotateEnumerator());
    }

    IEnumerator RotateEnumerator()
    {
        startRotation = transform.eulerAngles.y;

        rotateT = 0;
        isRotating = true;

        yield return new WaitUntil(() => !isRotating);

        manager.NextStep();
    }

    /// <summary>
    /// Collection only updates the list; the win itself is detected at the next NextStep call.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Coin"))
        {
            manager.coins.Remove(other.GetComponent<CoinRotate>());
            Destroy(other.gameObject);
        }
    }
}
