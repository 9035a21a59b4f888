/*
 * Runs one heist level. Start seeds a random generator from the world seed, places up to three
 * banks and the player, then enters LookForBank. Banks are placed by aiming at three points on a
 * line running from near the map centre outward, taking the nearest small visible building to each
 * point and snapping to the closest street crossing. Every stage change goes through SetStage,
 * whose internal handlers run before the static events fire. Player sets StageValue to the bank's
 * slot before entering Hacking, and entering Hacking or Running reads StageValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DalriVex.Center;
using GameAnalyticsSDK;
using Random = System.Random;

/// <summary>
/// Stages: 
/// 1) Car moves to POI
/// 2) Hack POI
/// 3) Car moves to the exit sign
/// </summary>
public class GameBehaviour : MonoBehaviour
{
    #region GameStage enum

    public enum GameStage
    {
        Init,
        LookForBank,
        Hacking,
        Running,
        End
    }

    #endregion

    public const float EPSILON = 0.001f;
    public static GameBehaviour instance;

    /// <summary>
    /// Set from StageValue on entering Hacking, so it holds the chosen bank's slot index into
    /// rewards, not an amount.
    /// </summary>
    public int chosenReward;
    /// <summary>
    /// One reward per slot, taken from Wallet by slot difficulty; during the tutorial the slot 0
    /// entry is overwritten with 1000.
    /// </summary>
    public int[] rewards;

    public bool bonusesUsed;

    public bool alarmRaised;
    public int bonusGold;

    public static event Action<GameStage, GameStage> OnStageEnter;
    public static event Action<GameStage> OnStageExit;

    public GameStage Stage
    {
        get { return stage; }
    }

    /// <summary>
    /// Holds only the placed banks, in slot order, after InitializePoi; DestroyPoi empties it.
    /// </summary>
    public GameObject[] PoiGameObjects { get; private set; }
    private const int poiCount = 3;

    /// <summary>
    /// Random angle, in radians, of the outer bank point; InitializePlayer reuses it to shift the
    /// start position sideways.
    /// </summary>
    private float poiAngle;
    public World world;
    public Player player;
    private GameStage stage;
    public int StageValue { get; set; }
    /// <summary>
    /// Seeded from world.Seed so a seed gives the same layout; each draw shifts every later one, so
    /// the order of rnd calls decides the layout.
    /// </summary>
    private Random rnd;

    void Start()
    {
        // Must be seeded before InitializePoi, and InitializePlayer needs the placed banks and
        // poiAngle, so these calls must keep this order.
        rnd = new Random(world.Seed);
        InitializePoi();
        InitializePlayer();
        SetStage(GameStage.LookForBank);

        // In the first-launch tutorial the skills bar is hidden and movement stays blocked until
        // the assistant message is dismissed.
        if (Assistant.AssistantStateEnum.FirstLaunch == Assistant.Instance.CurrentState)
        {
            BottomSkills.Instance.Hide();
            GameGUI.instance.blockMove = true;
            Assistant.Instance.Show(L.GetText("assistant_1"), true, () => { GameGUI.instance.blockMove = false; });
        }

        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.SecondLauch)
        {
            // On the second launch, dismissing the message advances the assistant state.
            Assistant.Instance.Show(L.GetText("assistant_8"), true, () => { Assistant.Instance.NextState(); });
        }
    }

    private void Awake()
    {
        // Runs when Loader adds this component, before Start, so Player can read the stage through
        // this static.
        instance = this;
    }

    public void SetStage(GameStage newStage)
    {
        Debug.Log("New stage: " + newStage);
        Fader.instance.SetMode(Fader.FaderModeEnum.Fader);

        // stage changes before any handler runs, so exit handlers and listeners already read the
        // new Stage.
        var oldStage = stage;
        stage = newStage;

        OnStageExitInternal(oldStage);
        OnStageEnterInternal(oldStage, newStage);
        if (OnStageExit != null) OnStageExit(oldStage);
        if (OnStageEnter != null) OnStageEnter(oldStage, newStage);
    }

    private void OnStageExitInternal(GameStage oldStage)
    {
        // Leaving Running removes the police controller that SpawnPolice added.
        if (oldStage == GameStage.Running)
            Destroy(gameObject.GetComponent<PoliceController>());
    }

    private void OnStageEnterInternal(GameStage oldStage, GameStage newStage)
    {
        if (newStage == GameStage.Running)
        {
            // End signs stay hidden until Running; only their child MeshRenderer is switched on.
            var endSigns = GameObject.FindGameObjectsWithTag("endsign");
            foreach (var sign in endSigns)
            {
                sign.GetComponentInChildren<MeshRenderer>().enabled = true;
            }

            DestroyPoi();
            // Here StageValue is read as the police delay in seconds.
            StartCoroutine(SpawnPolice(StageValue));
        }

        if (newStage == GameStage.Hacking)
        {
            chosenReward = StageValue;
        }
    }

    private IEnumerator SpawnPolice(float delay)
    {
        // Calls ChangePhase(2) on the main camera's object through SendMessage, which logs an
        // error if no component there handles it.
        Camera.main.SendMessage("ChangePhase", 2);
        // Police arrive one second before the delay ends, so a StageValue of 5 waits 4 seconds.
        yield return new WaitForSeconds(delay - 1);
        gameObject.AddComponent<PoliceController>();
        MusicController.Instance.Play("siren/4");
    }

    private void DestroyPoi()
    {
        for (int i = 0; i < PoiGameObjects.Length; i++)
        {
            PoiGameObjects[i].GetComponent<Animator>().SetTrigger("remove");
            // Destroy takes seconds here, so the removed objects go 2 seconds after the remove
            // trigger.
            Destroy(PoiGameObjects[i], 2);
        }

        PoiGameObjects = new GameObject[0];
    }

    private void InitializePoi()
    {
        // rewards is filled for all three slots even if some slots get no bank.
        rewards = new int[poiCount];

        for (int i = 0; i < poiCount; i++)
        {
            rewards[i] = Wallet.GetRewardForDifficulty(i);
        }

        // Рандомим положение 1 POI.
        var cMax = Mathf.Min(world.HSize/2f, world.VSize/2f) * 0.01f;
        // cMax keeps the first point within 1% of half the smaller world side from the centre, and
        // rMax puts the last point at 70% of it; with a smaller side of 800, cMax is 4 and rMax is
        // 280.
        var rMax = Mathf.Min(world.HSize/2f, world.VSize/2f) * 0.7f;

        Vector2 den = new Vector2(rnd.Range(-cMax, cMax), rnd.Range(-cMax, cMax));

        poiAngle = (float) rnd.NextDouble()*Mathf.PI*2;
        Vector2 port =
            new Vector2(Mathf.Cos(poiAngle)*rMax,
                Mathf.Sin(poiAngle)*rMax);

        Debug.DrawLine(new Vector3(den.x, 1, den.y), new Vector3(port.x, 1, port.y), Color.red, 100, false);

        // The goals lie near the centre, halfway out and on the circle, so slot 0 is nearest the
        // middle and slot 2 is farthest out.
        Vector2[] positionGoals = new Vector2[]
        {
            den,
            (port - den)*0.5f + den,
            port
        };

        float[] minsq = new float[] {float.MaxValue, float.MaxValue, float.MaxValue};
        Rect[] bests = new Rect[poiCount];

        // Only visible buildings with an area under 5000 qualify; if none do, every bests entry
        // keeps a default Rect centred at the origin.
        var candidates = world.Buildings.Where(b => b.GetSquare() < 5000f && b.IsVisible());

        // One building can be nearest to several goals, so two slots may share a building.
        foreach (Rect r in candidates)
        {
            for (int i = 0; i < poiCount; i++)
            {
                float dist = (r.center - positionGoals[i]).sqrMagnitude;
                if (dist < minsq[i])
                {
                    bests[i] = r;
                    minsq[i] = dist;
                }
            }
        }

        for (int i = 0; i < bests.Length; i++)
            Debug.DrawLine(new Vector3(bests[i].center.x, 0, bests[i].center.y),
                new Vector3(bests[i].center.x, 60, bests[i].center.y), Color.green, 999);

        minsq = new float[] {float.MaxValue, float.MaxValue, float.MaxValue};
        Vector2?[] rpositions = new Vector2?[poiCount];

        foreach (var st in world.Streets)
        {
            Vector2 st0 = new Vector2(st.x0, st.y0);
            Vector2 st1 = new Vector2(st.x1, st.y1);
            for (int i = 0; i < poiCount; i++)
            {
                // Each chosen building centre gets a cross of two segments of length side, one
                // vertical and one horizontal; a street crossing either segment gives a candidate
                // entrance.
                float side = 40f + Street.GetBuildingsPadding() * 2;
                var rbest = bests[i].center;
                var rbestup = rbest + Vector2.up*side*0.5f;
                var rbestdw = rbest + Vector2.down*side*0.5f;
                var rbestrt = rbest + Vector2.right*side*0.5f;
                var rbestlt = rbest + Vector2.left*side*0.5f;

                Vector2 inters;
                if (PolygonHelper.LineSegementsIntersect(st0, st1, rbestdw, rbestup, out inters))
                {
                    // Across all streets, the crossing closest to the building centre is kept; a
                    // slot that no street crosses stays null.
                    if (rpositions[i] == null ||
                        Vector2.Distance(inters, rbest) < Vector2.Distance(rbest, rpositions[i].Value))
                        rpositions[i] = inters;
                    Debug.DrawLine(new Vector3(inters.x, 0, inters.y), new Vector3(inters.x, 60, inters.y), Color.green,
                        999);
                }

                if (PolygonHelper.LineSegementsIntersect(st0, st1, rbestlt, rbestrt, out inters))
                {
                    if (rpositions[i] == null ||
                        Vector2.Distance(inters, rbest) < Vector2.Distance(rbest, rpositions[i].Value))
                        rpositions[i] = inters;
                    Debug.DrawLine(new Vector3(inters.x, 0, inters.y), new Vector3(inters.x, 60, inters.y), Color.green,
                        999);
                }
            }
        }


        // Sized to three with gaps; the null entries are filtered out at the end, so each bank's
        // slot, and its reward, is kept in its name.
        PoiGameObjects = new GameObject[rpositions.Length];
        for (int i = 0; i < poiCount; ++i)
        {
            // убираем лишние объекты в tut
            if (!rpositions[i].HasValue && (i > 0 || Assistant.Instance.CurrentState >= Assistant.AssistantStateEnum.InspectingUpgrades)) continue;
            Vector3 pos = rpositions[i].GetValueOrDefault();
            Rect rctToDelete = bests[i];
            // Before InspectingUpgrades only slot 0 is placed, using the position and building of
            // the last slot that found a street, with a reward of 1000.
            if (Assistant.Instance.CurrentState < Assistant.AssistantStateEnum.InspectingUpgrades)
            {
                if (i == 0)
                {
                    // FindLastIndex returns -1 when no slot has a position, and indexing bests
                    // with -1 throws.
                    var farthest = Array.FindLastIndex(rpositions, p => p.HasValue);
                    rctToDelete = bests[farthest];
                    pos = rpositions[farthest].Value;
                    rewards[i] = 1000;
                }
                else continue;
            }

            // The marker prefab is chosen by slot, from poi0 to poi2.
            PoiGameObjects[i] =
                Resources.Load("Game/World/Objects/Prefabs/poi" + i) as GameObject;
            PoiGameObjects[i] =
                UnityEngine.Object.Instantiate(PoiGameObjects[i]);
            PoiGameObjects[i].transform.SetParent(transform);
            PoiGameObjects[i].transform.localPosition =
                new Vector3(pos.x, 0.2f, pos.y);
            PoiGameObjects[i].name = "POI_" + i;

            // SendMessage passes the reward text to whichever component on the marker handles
            // SetText.
            PoiGameObjects[i].SendMessage("SetText", rewards[i].ToString());

            // The building is found by the name "building." plus its id; the bank takes its
            // parent, position, scale and name, so later lookups by that name still work.
            var objToReplace = GameObject.Find("building." + rctToDelete.GetId());
            var newObj =
                UnityEngine.Object.Instantiate(
                    Resources.Load("Game/World/City/Prefabs/bank_" + rnd.Next(1, 2)) as GameObject);
            newObj.transform.localEulerAngles = new Vector3(0, rnd.Next(0, 2)*180, 0);
            newObj.isStatic = true;
            newObj.transform.SetParent(objToReplace.transform.parent);
            newObj.transform.localPosition = objToReplace.transform.localPosition;
            newObj.transform.localRotation = objToReplace.transform.localRotation;
            newObj.name = string.Format("building.{0}", rctToDelete.GetId());
            newObj.transform.localScale = objToReplace.transform.localScale;
            UnityEngine.Object.Destroy(objToReplace);
        }

        PoiGameObjects = PoiGameObjects.Where(p => p != null).ToArray();
    }

    private void InitializePlayer()
    {
        // First and Last are the innermost and outermost placed banks; First throws if no bank was
        // placed.
        Vector3 p1 = PoiGameObjects.First().transform.position;
        Vector3 p2 = PoiGameObjects.Last().transform.position;
        Vector3 playerMovementDirection = (p2 - p1)*0.5f;
        // With a single bank both points match, so a random direction of length 100 from Unity's
        // unseeded generator is used, and this start is not repeatable for a seed.
        if (p1 == p2)
            playerMovementDirection = UnityEngine.Random.onUnitSphere*100;
        Vector3 playerInitialPos = p1 + playerMovementDirection;

        // coff is +1 or -1, since Sign returns 1 for zero, and it turns the shift a quarter turn
        // either way from poiAngle.
        float coff = Mathf.Sign((float) rnd.NextDouble()*2f - 1f);
        float alpha = poiAngle + Mathf.PI*0.5f*coff;
        // Example: banks at x 0 and x 200 give a start point at x 100, shifted sideways by 50.
        playerInitialPos += new Vector3(
            playerMovementDirection.magnitude*Mathf.Cos(alpha),
            0,
            playerMovementDirection.magnitude*Mathf.Sin(alpha))*0.5f;

        // Рандомим положение игрока. между 1 и 3.
        Crossroad c = world.GetNearestCrossRoad(new Vector2(playerInitialPos.x, playerInitialPos.z));

        // The player starts at the crossroad nearest that point; Player.Awake runs during
        // AddComponent.
        GameObject playergo = Resources.Load("Game/World/Objects/Prefabs/player") as GameObject;
        playergo = Instantiate(playergo);
        player = playergo.AddComponent<Player>();
        player.transform.SetParent(gameObject.transform);
        player.SetStartPosition(c);
    }
}
