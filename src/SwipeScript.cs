/*
 * Turns touches into player commands: a short, quick touch stops the player and a quick drag sets
 * the next move along the dominant axis of the drag.
 */
using UnityEngine;

public class SwipeScript : MonoBehaviour {

	/// <summary>
	/// Distances are screen pixels and times seconds; a touch of exactly 50 pixels is neither a tap
	/// nor a swipe.
	/// </summary>
	private float minSwipeDist = 50;
	private float maxSwipeTime = 0.3f;
	/// <summary>
	/// Start time and position are shared by all touches, so a new finger's Began overwrites them.
	/// </summary>
	private float fingerStartTime = 0.0f;
	private Vector2 fingerStartPos = Vector2.zero;
	
	private bool isSwipe = false;

    
    // Update is called once per frame
    void Update() {

        if(GameGUI.instance.blockMove) {
            return;
        }

        if (Input.touchCount > 0) {
            foreach (Touch touch in Input.touches) {
                switch (touch.phase) {
                    case TouchPhase.Began:
                            /* this is a new touch */
                            isSwipe = true;
                            fingerStartTime = Time.time;
                            fingerStartPos = touch.position;
                        break;

                    case TouchPhase.Canceled:
                        /* The touch is being canceled */
                        isSwipe = false;
                    break;

                    case TouchPhase.Ended:
                            // Time.time is frame time, so the gesture is timed between the frames
                            // of Began and Ended.
                            float gestureTime = Time.time - fingerStartTime;
                            float gestureDist = (touch.position - fingerStartPos).magnitude;
                            
                            if (isSwipe && gestureTime < maxSwipeTime && gestureDist < minSwipeDist) {
                                // Taps below 12.9166% of screen height, measured from the bottom,
                                // do not stop the player.
                                if (touch.position.y > Screen.height * 0.129166f) {
                                    Player.instance.Stop();
                                }
                            }

                            if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist) {
                                Vector2 direction = touch.position - fingerStartPos;
                                Vector2 swipeType = Vector2.zero;

                                // Equal horizontal and vertical extents count as vertical; a drag
                                // of (80, -30) pixels becomes a right move.
                                if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
                                    swipeType = Vector2.right * Mathf.Sign(direction.x);
                                } else {
                                    swipeType = Vector2.up * Mathf.Sign(direction.y);
                                }

                                if (swipeType.x != 0.0f) {
                                    if (swipeType.x > 0.0f) {
                                        Player.instance.SetNextMoveVector(Vector2.right);
                                    } else {
                                        Player.instance.SetNextMoveVector(Vector2.left);
                                    }

                                }

                                if (swipeType.y != 0.0f) {
                                    if (swipeType.y > 0.0f) {
                                        Player.instance.SetNextMoveVector(Vector2.up);
                                    } else {
                                        Player.instance.SetNextMoveVector(Vector2.down);
                                    }

                                }
                            }

                        break;
                }
            }
        }
    }
}
