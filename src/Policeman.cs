/*
 * A police unit that moves between crossroads and hunts the player. FinishedMove, also called from
 * Start, picks the next leg: a random patrol step, or a chase step when alarmed or a hunter. Each
 * unblocked frame Update eases speed, runs CheckAlarm and CheckCollide and may pause for tutorial
 * hints.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DalriVex.Center;

public class Policeman : BaseUnit {

    public bool playerHunter;

    public bool SeePlayer {
        get {
            return Vector3.Distance(transform.localPosition, Player.instance.transform.localPosition) < PoliceController.lookRadius;
        }
    }

    public AudioClip[] alerts;

    float lastPlayerSeen = 0;

    public bool isAlarm = false;

    /// <summary>
    /// Crossroad left on the last leg, so random patrol avoids turning straight back.
    /// </summary>
    Crossroad prevPoint;

    PoliceBlink policeBlink;

    /// <summary>
    /// Cached in Awake, which runs during Instantiate, so StartAlarm called right after spawning
    /// can already use it.
    /// </summary>
    void Awake() {
        policeBlink = gameObject.GetComponentInChildren<PoliceBlink>();
    }

    void Start () {

        // Units alarmed before Start, as alarmed spawns are, keep their effect on.
        if(!isAlarm) {
            StopAlarm();
        }

        CheckAlarm();

        FinishedMove();
    }

    protected override void FinishedMove() {
        if (!isAlarm && !playerHunter) {
            CalcNextRandomMove();
        } else {
            CalcNextChaseMove();
        }
    }

    void CalcNextChaseMove() {

        Vector3 playerVector3 = Player.instance.transform.localPosition - transform.localPosition;
        Vector2 playerVector2 = new Vector2(playerVector3.x, playerVector3.z);
        
        // Picks the exit whose direction best matches the direction to the player: with the player
        // due north, north scores 1, east 0 and south -1.
        Crossroad chosen = GetAvailableMoves(CurrentCrossroad)
                                .OrderByDescending(c => Vector3.Dot(playerVector2.normalized, (c.position - CurrentCrossroad.position).normalized))
                                .FirstOrDefault();

        SetNextMoveVector((chosen.position - CurrentCrossroad.position).normalized);

        prevPoint = CurrentCrossroad;
    }

    void CalcNextRandomMove() {
        var availableMoves = GetAvailableMoves(CurrentCrossroad);

        // Dropping the previous crossroad only when another exit exists lets a unit turn back out
        // of a dead end.
        if (availableMoves.Count() > 1) {
            availableMoves = availableMoves.Where(c => !c.Equals(prevPoint));
        }

        if(availableMoves.Count() > 1) {

            List<Vector2> highwayEnds = new List<Vector2>();

            // Exits landing exactly on an end of a highway the unit stands on are then excluded;
            // if all remaining exits are such ends the list empties and the error branch below is
            // taken.
            if (CurrentCrossroad.street1.size == Street.StreetSize.Highway) {
                highwayEnds.Add(new Vector2(CurrentCrossroad.street1.x0, CurrentCrossroad.street1.y0));
                highwayEnds.Add(new Vector2(CurrentCrossroad.street1.x1, CurrentCrossroad.street1.y1));
            }

            if (CurrentCrossroad.street2 != null && CurrentCrossroad.street2.size == Street.StreetSize.Highway) {
                highwayEnds.Add(new Vector2(CurrentCrossroad.street2.x0, CurrentCrossroad.street2.y0));
                highwayEnds.Add(new Vector2(CurrentCrossroad.street2.x1, CurrentCrossroad.street2.y1));
            }

            List<Crossroad> goodMove = new List<Crossroad>();

            foreach(var move in availableMoves) {
                bool isBad = false;
                foreach(var f in highwayEnds) {
                    float distance = Vector2.Distance(move.position, f);
                    if(distance < 0.001f) {
                        isBad = true;
                    }
                }

                if(!isBad) {
                    goodMove.Add(move);
                }
            }

            availableMoves = goodMove;

        }

        var chosen = availableMoves.OrderBy(c => Random.value).FirstOrDefault();

        if (chosen == null) {
            Debug.LogErrorFormat("CHOSEN IS NULL (World: {0}, startPoint: {1}, endPoint: {2})", GameBehaviour.instance.world.Seed, startCrossroad, endCrossroad);
            return;
        }

        prevPoint = CurrentCrossroad;
        SetNextMoveVector((chosen.position - CurrentCrossroad.position).normalized);

    }

    public void StartAlarm(float addOnSeconds = 0) {
        GameBehaviour.instance.alarmRaised = true;
        policeBlink.StartAlarmEffect();
        // addOnSeconds pushes the last sighting forward: StartAlarm(3) at t = 10 stores 13, so
        // without new sightings the alarm ends after t = 16.
        lastPlayerSeen = Time.time + addOnSeconds;
        isAlarm = true;
        speed = PoliceController.chargeSpeed;

        System.Random r = new System.Random();

        MusicController.Instance.Play(alerts[r.Next(0, alerts.Length)]);

        // Reverses when the player is more than 60 degrees off the current heading, a dot below
        // 0.5.
        if (Vector2.Dot((Player.instance.Position2d - Position2d).normalized, MoveVector) < 0.5f) {
            Reverse();
            prevPoint = startCrossroad;
        }
    }

    void StopAlarm() {
        policeBlink.StopAlarmEffect();
        isAlarm = false;
    }

    void CheckAlarm() {
        float distance = Vector3.Distance(transform.localPosition, Player.instance.transform.localPosition);

        // Raising needs sight range, at least one street shared with the player and a visible
        // player.
        if (!isAlarm && distance < PoliceController.lookRadius && Streets.Intersect(Player.instance.Streets).Count() > 0 && !Player.instance.Invisible) {
            StartAlarm();
        }

        // Keeping the alarm needs only 1.5 times the sight range, 22.5 at the default radius of
        // 15, on any street.
        if (isAlarm && distance < PoliceController.lookRadius * 1.5f) {
            lastPlayerSeen = Time.time;
        }

        if (isAlarm) {
            if (Time.time - lastPlayerSeen > 3 || Player.instance.Invisible) {
                StopAlarm();
            }
        }

    }

    protected override void Update() {

        if(GameGUI.instance.blockMove) {
            return;
        }

        if(GameBehaviour.instance.Stage == GameBehaviour.GameStage.End) {
            return;
        }

        float speedTo = PoliceController.normalSpeed;

        if (isAlarm) {
            speedTo = PoliceController.alarmSpeed;
        }

        // Lerp by deltaTime closes only a small fraction of the gap each frame, so speed changes
        // ease in over seconds.
        speed = Mathf.Lerp(speed, speedTo, Time.deltaTime);

        CheckAlarm();
        CheckCollide();

        // First tutorial hint, shown once via bonus_1_said when a unit comes within 1.75 times
        // sight range; movement stays blocked until the assistant callback clears it.
        if (!PoliceController.instance.bonus_1_said && Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch && Vector3.Distance(transform.localPosition, Player.instance.transform.localPosition) < PoliceController.lookRadius * 1.75f) {
            PoliceController.instance.bonus_1_said = true;
            GameGUI.instance.blockMove = true;

            Wallet.SetBonusCount(1, 1);
            BottomSkills.Instance.UpdateButtons();

            Assistant.Instance.Show(L.GetText("assistant_5"), false, () => {
                GameGUI.instance.blockMove = false;
            });
            BottomSkills.Instance.GoTop();
        }

        // The second hint has no once-only flag; it is gated by skill 2 not being in progress and
        // needs an alarmed unit within half the sight range.
        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch && !BottomSkills.Instance.IsInProgress(2) && Vector3.Distance(transform.localPosition, Player.instance.transform.localPosition) < PoliceController.lookRadius * 0.5f && isAlarm) {
            GameGUI.instance.blockMove = true;

            Wallet.SetBonusCount(2, 1);
            BottomSkills.Instance.UpdateButtons();

            Assistant.Instance.Show(L.GetText("assistant_6"), false, () => {
                GameGUI.instance.blockMove = false;
            });
            BottomSkills.Instance.GoTop();

        }

        base.Update();
    }

    public void CheckCollide() {
        // Catching means coming within 0.5 units of a visible player, and never happens in the
        // first-launch tutorial.
        if (Assistant.Instance.CurrentState != Assistant.AssistantStateEnum.FirstLaunch && Vector3.Distance(transform.localPosition, Player.instance.transform.localPosition) < 0.5f && !Player.instance.Invisible) {
            GameGUI.instance.ShowLose();
        }
    }

    void FixedUpdate() {
    }
}
