/*
 * Reads keyboard input each frame and forwards it to the player: A, D, W and S queue a move left,
 * right, up or down, and Space stops the car.
 */
using UnityEngine;

public class Controls : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A)) Player.instance.SetNextMoveVector(Vector2.left);
        if (Input.GetKeyDown(KeyCode.D)) Player.instance.SetNextMoveVector(Vector2.right);
        if (Input.GetKeyDown(KeyCode.W)) Player.instance.SetNextMoveVector(Vector2.up);
        if (Input.GetKeyDown(KeyCode.S)) Player.instance.SetNextMoveVector(Vector2.down);
        if (Input.GetKeyDown(KeyCode.Space)) Player.instance.Stop();
    }
}
