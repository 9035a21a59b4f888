/*
 * Once a second, shows as hh:mm:ss what is left of the offer window, which is OFFER_DURATION
 * seconds minus the time since Wallet.LastOffer.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public class OfferTime : MonoBehaviour {

    Text text;
    float lastTick;
    void Awake()
    {
        text = GetComponent<Text>();
    }
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Time.time - lastTick >= 1)
        {
            lastTick = Time.time;
            // After the window expires the TimeSpan is negative, and its parts print with minus
            // signs.
            var result = new TimeSpan(0, 0, Constants.OFFER_DURATION) - (DateTime.Now - Wallet.LastOffer);
            text.text = string.Format("{0:00}:{1:00}:{2:00}", result.Hours, result.Minutes, result.Seconds);
        }
	}
}
