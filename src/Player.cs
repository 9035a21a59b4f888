/*
 * Drives the player's car. The car takes move commands only while looking for a bank or running,
 * and each command also spawns a way tip that previews the route. Update freezes the car while
 * movement is blocked or during Hacking and End. It starts Hacking when the car reaches a bank and
 * shows the win screen when the car reaches a highway end while Running.
 */
using UnityEngine;
using DalriVex.Center;
using System.Linq;

public class Player : BaseUnit
{
    public static Player instance;
    public float desiredSpeed;

    private bool invisible;
    private Color desiredColor = Color.white;
    /// <summary>
    /// This is the shared material, so colour changes apply to every renderer that uses it.
    /// </summary>
    private Material myMaterial;

    public bool Invisible
    {
        get { return invisible; }
        set
        {
            invisible = value;
            if (value == true)
            {
                GetComponent<TrailRenderer>().enabled = false;
                desiredColor.a = 0.3f;
            }
            else
            {
                GetComponent<TrailRenderer>().enabled = true;
                desiredColor.a = 1f;
            }
        }
    }

    public Crossroad TargetCrossroad
    {
        get { return endCrossroad; }
    }

    void Awake()
    {
        instance = this;
        myMaterial = GetComponentInChildren<MeshRenderer>().sharedMaterial;
        // Speed is 10 plus 0.2 per Speed skill level, so level 5 gives 11.
        speed = 10 + Skills.GetSkillLevel((int) SkillEnum.Speed)*0.2f;
        desiredSpeed = speed;
    }

    void Start()
    {
        PlayerCamera.Instance.GlitchStart();
        gameObject.AddComponent<Controls>();
        gameObject.AddComponent<SwipeScript>();
    }

    public override void SetNextMoveVector(Vector2 direction)
    {
        if(GameBehaviour.instance.Stage != GameBehaviour.GameStage.LookForBank && GameBehaviour.instance.Stage != GameBehaviour.GameStage.Running)
            return;
        // Only a move almost exactly opposite the current one reverses at once; any other
        // direction is queued.
        if (MoveVector.sqrMagnitude > 0 && Vector2.Dot(direction, MoveVector) < -.999f)
        {
            Reverse();
        }
        else
            base.SetNextMoveVector(direction);


        GameObject go = Instantiate(Resources.Load<GameObject>("Game/World/Objects/Prefabs/wayTip"));
        var scr = go.GetComponent<WayTip>();
        scr.transform.SetParent(gameObject.transform.parent);
        // The tip copies the car's current route state so it follows the path the car will take.
        scr.startCrossroad = startCrossroad;
        scr.endCrossroad = endCrossroad;
        scr.position = position;
        scr.SetNextMoveVector(direction);
    }

    protected override void Update()
    {
        // F10 and F11 force the win or lose screen and F12 toggles invisibility, all before the
        // movement-block check.
        if (Input.GetKeyUp(KeyCode.F10)) GameGUI.instance.ShowWin();
        if (Input.GetKeyUp(KeyCode.F11)) GameGUI.instance.ShowLose();
        if (Input.GetKeyUp(KeyCode.F12)) Invisible = !Invisible;
        // Returning here also skips base.Update, so the car stands still.
        if(GameGUI.instance.blockMove)
            return;
        // The colour eases toward the target alpha that Invisible sets.
        myMaterial.color = Color.Lerp(myMaterial.color, desiredColor, Time.deltaTime*3);
        if(GameBehaviour.instance.Stage == GameBehaviour.GameStage.End ||
           GameBehaviour.instance.Stage == GameBehaviour.GameStage.Hacking)
            return;
        if(GameBehaviour.instance.Stage == GameBehaviour.GameStage.Running)
        {
            var foundStreet = Streets;
            foreach (var s in foundStreet.Where(s=>s.size == Street.StreetSize.Highway))
            {
                // Coming within 1 unit of either end of any highway street wins the level.
                if (Vector2.Distance(Position2d, new Vector2(s.x0,s.y0)) < 1 || Vector2.Distance(Position2d, new Vector2(s.x1, s.y1)) < 1)
                {
                    GameGUI.instance.ShowWin();
                }
            }
        }
		if (GameBehaviour.instance.Stage == GameBehaviour.GameStage.LookForBank)
		{
            for (int i = 0; i < GameBehaviour.instance.PoiGameObjects.Length; i++)
			{
				// Entering within 1 unit of a bank records its slot, from its name "POI_" + slot, as
				// StageValue and starts Hacking for that bank.
				if (Vector3.Distance(transform.localPosition, GameBehaviour.instance.PoiGameObjects[i].transform.localPosition) < 1)
				{
					//Second parametr is index of bank 
					SGAnalytics.NewDesignEvent("chosen_bank", i); 
					SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "chosen_bank_progress_" + i);

			        GameBehaviour.instance.StageValue = int.Parse(GameBehaviour.instance.PoiGameObjects[i].name.Substring("POI_".Length));
					GameBehaviour.instance.SetStage(GameBehaviour.GameStage.Hacking);
					break;	
				}
			}
		}
        // speed eases toward desiredSpeed instead of jumping to it.
        speed = Mathf.Lerp(speed, desiredSpeed, Time.deltaTime);
        base.Update();
    }
}
