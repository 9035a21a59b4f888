/*
 * Shows an mm:ss countdown to the next fuel unit while the wallet's fuel is zero, and clears it
 * once fuel is positive. A coroutine started in Awake polls every 0.1 seconds and invokes
 * updateFuel when the remaining time is zero or less.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
public class FuelConsumer : MonoBehaviour {

    public UnityEvent updateFuel;
    Text text;
    string cachedText;

    void Awake()
    {
        text = GetComponent<Text>();
        text.text = string.Empty;
        StartCoroutine(UpdateData());
    }

    System.Collections.IEnumerator UpdateData()
    {
        while(true)
        {
            if (Wallet.Fuel > 0)
            {
                // The label is cleared only when something was shown, which avoids rewriting the
                // text on every poll.
                if (!string.IsNullOrEmpty(cachedText))
                {
                    text.text = string.Empty;
                    cachedText = string.Empty;
                }
            }
            if (Wallet.Fuel == 0)
            {
                System.TimeSpan ts = Wallet.GetNextFuelDeltaTime();
                cachedText = string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
                text.text = cachedText;
                // This fires on every poll while fuel stays at zero and the time is not positive,
                // so it can fire up to ten times a second until fuel arrives.
                if (ts.TotalSeconds <= 0)
                {
                    updateFuel.Invoke();
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
}
