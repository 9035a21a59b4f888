/*
 * Drives the bonus buttons, one per index below bonusCount; each spends a bonus stored in Wallet
 * on a timed effect: doubled player speed, slowed police and street speed, or player invisibility.
 * Activate applies the effect and starts a coroutine that calls Deactivate after the bonus's
 * duration to apply the inverse. The activations and durations arrays drive both button
 * availability and the fill drawn in Update.
 */
using System.Collections;
using System.Linq;
using DalriVex.Center;
using UnityEngine;
using UnityEngine.UI;

public class BottomSkills : MonoBehaviour
{
    public int bonusCount = 3;
    private Text[] counts;
    private Button[] buttons;
    private Image[] fills;
    private float[] activations;
    private float[] durations;

    public static BottomSkills Instance { get; private set; }

    public bool IsInProgress(int index)
    {
        // activations start at float.MinValue, so no bonus counts as running before its first use.
        return Time.time >= activations[index] && Time.time < activations[index] + durations[index];
    }

    private void Awake()
    {
        Instance = this;
        // counts and fills are paired with buttons by index, so the child Texts and Buttons must
        // come in matching order.
        counts = GetComponentsInChildren<Text>();
        buttons = GetComponentsInChildren<Button>();
        fills = buttons.Select (b => b.transform.Find ("Fill").GetComponent<Image> ()).ToArray ();
        durations = new float[bonusCount];
        activations = new float[bonusCount];

        for (int i = 0; i < bonusCount; i++)
        {
            // Duration adds 0.6 seconds per level of skill 6 + index; level 5 gives 3 + 3 = 6
            // seconds.
            durations[i] = 3f + Skills.GetSkillLevel(6 + i) * 0.6f;
            activations[i] = float.MinValue;
        }
        UpdateButtons();
        Hide();
    }

    public void Activate(int index)
    {
        var count = Wallet.GetBonusCount(index);
        if (count < 1)
        {
            return;
        }
        SGAnalytics.NewDesignEvent("bonus_activated", index);
        MusicController.Instance.Play("skill_" + index);
        // The count is spent before the effect applies, and the refresh below disables the button
        // while the bonus runs.
        Wallet.SetBonusCount(index, --count);
        counts[index].text = count.ToString();
        GameBehaviour.instance.bonusesUsed = true;
        activations[index] = Time.time;
        UpdateButtons();
        Assistant.Instance.Close();

        // Effects scale shared values rather than set them, so each branch must stay paired with
        // its exact inverse in Deactivate.
        if (index == 0)
        {
            Player.instance.desiredSpeed *= 2f;
        }
        if (index == 1)
        {
            PoliceController.normalSpeed /= 100f;
            PoliceController.alarmSpeed /= 100f;
            PoliceController.chargeSpeed /= 100f;
            StreetScript.speed /= 6f;
        }
        if (index == 2)
        {
            Player.instance.Invisible = true;
        }
        StartCoroutine(Deactivate(durations[index], index));

    }

    public void UpdateButtons()
    {
        for (int i = 0; i < bonusCount; i++)
        {
            counts[i].text = Wallet.GetBonusCount(i).ToString();
            if (Wallet.GetBonusCount(i) <= 0 || IsInProgress(i))
            {
                buttons[i].interactable = false;
            }
            else
            {
                buttons[i].interactable = true;
            }
        }
    }

    private void OnDestroy()
    {
        // The slowdown is on static fields, so a run that ends before Deactivate must undo it here.
        if (IsInProgress(1))
            Deactivate(1);
    }

    private void Deactivate(int index)
    {
        if (index == 0)
        {
            Player.instance.desiredSpeed /= 2f;
        }
        if (index == 1)
        {
            PoliceController.normalSpeed *= 100f;
            PoliceController.alarmSpeed *= 100f;
            PoliceController.chargeSpeed *= 100f;
            StreetScript.speed *= 6f;
        }
        if (index == 2)
        {
            Player.instance.Invisible = false;
        }
        UpdateButtons();
    }

    private IEnumerator Deactivate(float time, int index)
    {
        yield return new WaitForSeconds(time);
        Deactivate(index);
    }

    public void Hide()
    {
        for (var i = 0; i < bonusCount; i++)
        {
            buttons[i].gameObject.SetActive(false);
        }
    }

    public void Show()
    {
        for (var i = 0; i < bonusCount; i++)
        {
            buttons[i].gameObject.SetActive(true);
        }
    }

    public void GoTop()
    {
        transform.SetAsLastSibling();
    }

    private void Update()
    {
        for (int i = 0; i < bonusCount; i++)
        {
            var timeLeft = Time.time - activations[i];
            if (timeLeft < durations[i])
            {
                // Fill rises from 0 to 1 over the duration, e.g. 1.5 seconds into a 6 second bonus
                // shows 0.25, and is 0 otherwise.
                fills[i].fillAmount = timeLeft / durations[i];
            }
            else
            {
                fills[i].fillAmount = 0;
            }
        }
    }
}
