/*
 * Follows the player from above. Update eases the glitch effect, the camera height and the tilt.
 * LateUpdate then places the camera over the player after the player has moved. The glitch starts
 * only when Player calls GlitchStart.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera Instance { get; private set; }

    public float normalHeight = 50f;
    public float normalHeightPortrait = 70f;
    public float startHeight = 10f;
    public float xAngle = 85f;
    public float zStep = -3f;

    private float glitchEasingTime = 3;
    private float desiredGlitch = 0;
    private float currentHeight = 0;

    private GlitchEffect glitch;
    private bool started = false;

    void Awake()
    {
        Instance = this;
        glitch = Camera.main.GetComponent<GlitchEffect>();
    }

    public void GlitchStart()
    {
        glitch.intensity = 10;
        desiredGlitch = 1;
        started = true;
    }

    void Start()
    {
        // A rate of 9999 makes the clamped lerp reach its target at once, so during the tutorial
        // the glitch settles immediately.
        if(Assistant.Instance.CurrentState < Assistant.AssistantStateEnum.InspectingUpgrades)
            glitchEasingTime = 9999;

        transform.localEulerAngles = new Vector3(xAngle, 90, 0);
        currentHeight = startHeight;
    }

    void Update()
    {
        if (!started) return;
        glitch.intensity = Mathf.Lerp(glitch.intensity, desiredGlitch, Time.deltaTime * glitchEasingTime);
        // The effect switches off once it is within EPSILON of its target.
        if (Mathf.Abs(desiredGlitch - glitch.intensity) < GameBehaviour.EPSILON)
        {
            glitch.enabled = false;
        }
        else
        {
            glitch.enabled = true;
        }

        // Height eases toward 50 in landscape or 70 in portrait with the default values.
        currentHeight = Mathf.Lerp(currentHeight, Screen.width>Screen.height? normalHeight : normalHeightPortrait, Time.deltaTime);
        transform.localEulerAngles = Vector3.Lerp(transform.localEulerAngles, new Vector3(xAngle, 0, 0), Time.deltaTime*2);
    }

    void LateUpdate()
    {
        if (Player.instance != null)
        {
            transform.position = new Vector3(Player.instance.transform.localPosition.x, currentHeight,
                Player.instance.transform.localPosition.z + zStep);
        }
    }
}
