/*
 * Flashes a police light by switching its mesh texture, its light color and the parent trail's
 * tint between two states according to the fractional second. Without the alarm it stays in state
 * 1. StartAlarmEffect adds a flicker into state 2 and sets the light range to 15. StopAlarmEffect
 * sets the range to 0 and restores the trail tint.
 */
using UnityEngine;

public class PoliceBlink : MonoBehaviour {

    Renderer renderer;
    Light light;

    Texture2D sprite1;
    Texture2D sprite2;

    public Color light1;
    public Color light2;

    TrailRenderer trail;
    bool alarm;
    public bool alarmOnStart;
    public Color trailLight;
    


	// Use this for initialization
	void Awake () {
        trail = transform.parent.GetComponent<TrailRenderer>();
        renderer = GetComponent<MeshRenderer>();
        light = GetComponent<Light>();
        sprite1 = Resources.Load<Texture2D>("Game/World/Objects/police_off");
        sprite2 = Resources.Load<Texture2D>("Game/World/Objects/police_on");
        // This sets sharedMaterial, so every renderer using that material gets the off texture;
        // SetState later uses material, which gives this renderer its own copy.
        renderer.sharedMaterial.mainTexture = sprite1;
        if (alarmOnStart) StartAlarmEffect();
    }

    void SetState(int state)
    {
        if (state == 1)
        {
            renderer.material.mainTexture = sprite1;
            light.color = light1;
            // In state 1 the trail uses light1 while the alarm is on and trailLight otherwise.
            trail.material.SetColor("_TintColor", alarm ? light1 : trailLight);
        }
        else
        {
            renderer.material.mainTexture = sprite2;
            light.color = light2;
            trail.material.SetColor("_TintColor", light2);
        }
    }

	// Update is called once per frame
	void Update () {

        float time = Time.time - ((int)Time.time);
        // With the alarm on, 0–0.6 is state 1, 0.6–0.7 state 2, 0.7–0.8 state 1 and 0.8–0.9 state
        // 2; 0.9–1.0 sets nothing, so state 2 stays.
        if (time < 0.6f) SetState(1);
        else if (alarm && time >= 0.6f && time < 0.7f) SetState(2);
        else if (alarm && time >= 0.7f && time < 0.8f) SetState(1);
        else if (alarm && time >= 0.8f && time < 0.9f) SetState(2);
       
    }

    public void StartAlarmEffect()
    {
        light.range = 15;
        alarm = true;
    }

    public void StopAlarmEffect()
    {
        light.range = 0;
        alarm = false;
        trail.material.SetColor("_TintColor", trailLight);
    }
}
