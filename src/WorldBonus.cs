/*
 * Marks a pickup in the world. Each frame, while it is visible and the player is present, not
 * invisible and within 0.5 units of the parent, it grants fuel or gold. It then logs an analytics
 * event, spawns flying text, refreshes the top panel, plays a sound and destroys itself.
 */
using System;
using UnityEngine;

public class WorldBonus : MonoBehaviour {

    public GameObject flyingTextPrefab;

    public BonusTypeEnum type;
    public bool isVisible;

	// Use this for initialization
	void Start () {
	}

    void Pickup()
    {
        if (type == BonusTypeEnum.Fuel)
        {
            DalriVex.Center.SGAnalytics.NewDesignEvent("bonus_picked_fuel");
            int fuel = 1;
            GoFly("+" + fuel);
            // Fuel goes straight to the wallet, while gold below goes to the round's bonusGold.
            Wallet.Fuel += fuel;
        }
        if (type == BonusTypeEnum.Money)
        {
            DalriVex.Center.SGAnalytics.NewDesignEvent("bonus_picked_money");
	        // Integer Random.Range excludes the maximum, so the gold is between 30 and 59.
	        int gold = UnityEngine.Random.Range(30, 60);
            GoFly("+" + gold);
            GameBehaviour.instance.bonusGold += gold;
        }
        GameGUI.instance.UpdateTopPanel();
        MusicController.Instance.Play("bonus_pickup");
        Destroy(gameObject);
    }

    private void GoFly(string text)
    {
        GameObject fText = GameObject.Instantiate(flyingTextPrefab);
        // The flying text gets this bonus's parent and local position, so it appears where the
        // bonus was.
        fText.transform.SetParent(transform.parent);
        fText.transform.localPosition = transform.localPosition;
        // SendMessage calls SetText on whichever component of the spawned prefab defines it.
        fText.SendMessage("SetText", text);
    }

    void OnBecameVisible()
    {
        isVisible = true;
    }
    void OnBecameInvisible()
    {
        isVisible = false;
    }

	// Update is called once per frame
	void Update () {
        if (isVisible && Player.instance != null && Vector3.Distance(transform.parent.localPosition, Player.instance.transform.localPosition) < 0.5f && !Player.instance.Invisible)
        {
            Pickup();
        }
    }

    public enum BonusTypeEnum
    {
        Fuel,
        Money
    }
}
