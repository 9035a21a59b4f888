/*
 * Runs the lock-picking minigame. Start picks a panel of 4, 8 or 12 locks by difficulty, along
 * with a random correct lock. Click returns 1 for the correct lock, -1 for a wrong one, which
 * costs bonus time, and 0 once the game is finished. A correct click starts End, which opens every
 * lock, closes the panel and then calls onEndGame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LockGame : MonoBehaviour
{
	public enum DifficultyEnum
	{
		Easy=1,
		Medium,
		Hard
	}

	public DifficultyEnum difficulty = DifficultyEnum.Easy;
	public Action onEndGame;
	public GameObject panel12;
	public GameObject panel8;
	public GameObject panel4;
    private GameObject panel;

    private int correct;
    private bool done;
    private int bonusTime;
    private Text bonusText;
    private RectTransform progressBg;
    private RectTransform progressHandle;

	/// <summary>
	/// These are defaults only; Start overwrites both for each difficulty.
	/// </summary>
	private int maxBonusTime = 15;
	private int lockPenalty  = 2;


	private int cnt;

	public int BonusTime
	{
		get { return bonusTime; }
		set
		{
			bonusTime = value;
			UpdateBonusTime();
		}
	}

	private void UpdateBonusTime()
	{
		bonusText.text = L.GetText("bonus_time", bonusTime.ToString());
		var width = progressBg.rect.width;
		// The bar's right edge shrinks in proportion: 5 of 10 seconds on a bar 200 wide gives an
		// offset of -100, so the bar shows half full.
		progressHandle.offsetMax = new Vector2(-width * (1f - (bonusTime) / (float)maxBonusTime), 0);
	}

	void Awake()
	{
		// Cached here so UpdateBonusTime can use these components from Start onward.
		bonusText = transform.FindChild("hackFrame/Text").GetComponent<Text>();
		progressBg = transform.FindChild("hackFrame/Scrollbar").GetComponent<RectTransform>();
		progressHandle = progressBg.transform.GetChild(0).GetComponent<RectTransform>();
	}

	void Start()
	{
		var rnd = new System.Random();
		if (difficulty == DifficultyEnum.Easy)
		{
			maxBonusTime = 10;
			lockPenalty = 2;
			// Next excludes its upper bound, so correct falls between 1 and 4.
			correct = rnd.Next(1, 5);
			panel = panel4;
		}
		
		if (difficulty == DifficultyEnum.Medium)
		{
			maxBonusTime = 15;
			lockPenalty = 2;
			correct = rnd.Next(1, 9);
			panel = panel8;
		}
		
		if (difficulty == DifficultyEnum.Hard)
		{
			maxBonusTime = 20;
			lockPenalty = 2;
			correct = rnd.Next(1, 13);
			panel = panel12;
		}

        panel.SetActive(true);

		bonusTime = maxBonusTime;
		UpdateBonusTime();

		GetComponent<Animator>().SetTrigger("open");
    }

    private IEnumerator End()
    {
        // Set first so that clicks made during the closing animation return 0.
        done = true;
        yield return new WaitForSeconds(1f);
        foreach (var panelLock in panel.GetComponentsInChildren<Lock>())
        {
            panelLock.Unlock();
        }

        yield return new WaitForSeconds(1f);
        Close();
        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch)
        {
            GameGUI.instance.blockMove = true;
            // During the tutorial, onEndGame waits until the assistant message is dismissed.
            Assistant.Instance.Show(L.GetText("assistant_3"), true, () =>
            {
                GameGUI.instance.blockMove = false;
                if (onEndGame != null) onEndGame();
            });
        }
        else if (onEndGame != null)
        {
            onEndGame();
        }
    }

    public void Close()
    {
        GetComponent<Animator>().SetTrigger("close");
        Destroy(gameObject, 0.5f);
    }

	public int Click(int index)
	{
		if(done)
		    return 0;
        
        cnt++;

        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch)
		{
		    // In the tutorial the first five clicks always miss, and the sixth and later clicks
		    // succeed on any lock.
		    correct = -1;
            if(cnt > 5)
                correct = index;
        }

        if (index == correct)
		{
            if(cnt == 1)
                DalriVex.Center.SGStoreGameServices.UnlockAchievement("YOUR_ACHIEVEMENT_ID", true);
            StartCoroutine(End());
            return 1;
		}

        var defencesEasyLevel = Skills.GetSkillLevel(0);
        // Each wrong click costs lockPenalty seconds, with a floor at the level of skill 0: at
        // Medium with that skill at level 0, three misses leave 9.
        BonusTime = Mathf.Clamp(BonusTime - lockPenalty, defencesEasyLevel, maxBonusTime);
		return -1;
	}
}
