/*
 * Keeps a population of police units around the player and drives the shared alarm state. A
 * coroutine ticks every 0.1 s: it detects alarm start and stop across the listed units, spawns at
 * most one unit per tick by caps and cooldowns, and culls units beyond maxRadius.
 * GetBestNewUnitCrossroad supplies spawn points, filtered by distance and by angle to the player's
 * movement, which Update narrows over time through currentCone.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalriVex.Center;

public class PoliceController : MonoBehaviour {

    const float maxRadius = 120;

    /// <summary>
    /// Unit cap while any listed unit is alarmed; maxUnits is the normal cap and minUnits the floor
    /// refilled without cooldown.
    /// </summary>
    public int maxMaxUnits = 12;
    public int maxUnits = 10;
    public int minUnits = 8;
    public float spawnCooldown = 0.5f;
    public float alarmSpawnCooldown = 2f;
    public float coneNarrowPerSec = 0.08f;

    public static PoliceController instance;
    AudioSource src;
    AudioClip alertBack;

    public bool bonus_1_said = false;

    public static float lookRadius = 15;
    public static float normalSpeed = 3f;
    public static float alarmSpeed = 6f;
    /// <summary>
    /// Applied by StartAlarm as a burst; Policeman.Update then eases speed toward alarmSpeed or
    /// normalSpeed.
    /// </summary>
    public static float chargeSpeed = 9f;

    /// <summary>
    /// Only units in the list are checked, so tutorial hunters never count here or in
    /// IsAtLeastOneinAlarm.
    /// </summary>
    public bool IsAtLeastOneinAlarmAndSeePlayer {
        get {
            return units.Any(u => u.isAlarm && u.SeePlayer);
        }
    }
    public bool IsAtLeastOneinAlarm {
        get {
            return units.Any(u => u.isAlarm);
        }
    }

    void Awake() {
        alertBack = Resources.Load<AudioClip>("Sounds/Sounds/alarm");

        // Each level of skill 5 shrinks the sight radius by 5% of 15; at level 2, 15 becomes 13.5.
        lookRadius = 15f - 15f * Skills.GetSkillLevel(5) * 0.05f;

        src = gameObject.AddComponent<AudioSource>();
        src.volume = 1.0f;
        src.playOnAwake = false;
        src.clip = alertBack;
        src.loop = true;
        instance = this;
    }

    public float startCone = 0;
    public float currentCone = 0;
    public int unitsCount;
    Vector2 playerLastDirection;

    void Start() {

        // Reward 0 adds four to both caps and reward 1 adds two, so reward 0 turns the defaults 10
        // and 12 into 14 and 16; the tutorial override below still wins.
        switch(GameBehaviour.instance.chosenReward) {
            case 2:
                break;
            case 1:
                maxUnits += 2;
                maxMaxUnits += 2;
                break;
            case 0:
                maxUnits += 4;
                maxMaxUnits += 4;
                break;
        }

        units = new List<Policeman>();

        Fader.instance.SetMode(Fader.FaderModeEnum.Flares);

        // The coroutine waits one second before its first tick, so the tutorial caps set below are
        // in place before any spawn.
        StartCoroutine(SpawnCoroutine());

        // In the FirstLaunch tutorial state the caps are overridden, and two hunters are placed at the
        // ends of every highway. These hunters are not added to units, so they never count toward
        // caps and are never culled by distance.
        if(Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch) {
            maxUnits = 6;
            maxMaxUnits = 8;

            List<Street> highways = GameBehaviour.instance.world.Streets.Where(s => s.size == Street.StreetSize.Highway).ToList();
            foreach(Street h in highways) {

                Crossroad startCrossroad = null;
                Crossroad endCrossroad = null;

                if(h.Horizontal) {
                    // Ordering by the axis the highway runs along makes First and Last its two end
                    // crossroads.
                    var ordered = h.Crossroads.OrderBy(c => c.position.x);
                    startCrossroad = ordered.First();
                    endCrossroad = ordered.Last();
                } else {
                    var ordered = h.Crossroads.OrderBy(c => c.position.y);
                    startCrossroad = ordered.First();
                    endCrossroad = ordered.Last();
                }

                GameObject _police = Instantiate(Resources.Load("Game/World/Objects/Prefabs/police")) as GameObject;
                _police.transform.SetParent(transform);
                _police.name = "hunter";
                Policeman police = _police.GetComponent<Policeman>();
                police.playerHunter = true;
                police.SetStartPosition(startCrossroad);

                _police = Instantiate(Resources.Load("Game/World/Objects/Prefabs/police")) as GameObject;
                _police.name = "hunter";
                _police.transform.SetParent(transform);
                police = _police.GetComponent<Policeman>();
                police.playerHunter = true;
                police.SetStartPosition(endCrossroad);


            }

        }
        
    }

    void Destroy() {
        foreach (Policeman _p in units) {
            Destroy(_p.gameObject);
        }
    }

    void Update() {

        // Any change of player direction resets the cone to startCone.
        if(playerLastDirection != Player.instance.MoveVector) {
            playerLastDirection = Player.instance.MoveVector;
            currentCone = startCone;
        }

        // Between direction changes the value only grows; with startCone 0 and 0.08 per second it
        // reaches 0.4 after 5 s, and GetBestNewUnitCrossroad caps its use at 0.9, reached after
        // about 11 s.
        currentCone = Mathf.Clamp(currentCone + coneNarrowPerSec * Time.deltaTime, -1f, 1f);

        unitsCount = units.Count;
    }

    void OnStartAlarm() {
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "alarm");

        if(PlayerPrefs.GetInt("sounds", 1) == 1) {
            src.Play();
        }
    }

    void OnStopAlarm() {
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "alarm");
        src.Stop();
    }

    float lastUnit = 0;
    float lastAlarmUnit = 0;
    /// <summary>
    /// Alarm state of the previous tick, so start and stop handlers run only on transitions.
    /// </summary>
    bool wasAlarm = false;

    /// <summary>
    /// Units that count toward the caps and are subject to distance culling.
    /// </summary>
    List<Policeman> units;

    IEnumerator SpawnCoroutine() {

        yield return new WaitForSeconds(1);

        while (true) {

            // While movement is blocked the whole tick is skipped: no alarm edges, spawns, culling
            // or fader changes.
            if(GameGUI.instance.blockMove) {
                yield return new WaitForSeconds(0.1f);
                continue;
            }

            bool oneInAlarm = IsAtLeastOneinAlarm;

            if (oneInAlarm && !wasAlarm) {
                OnStartAlarm();
            }
                
            if (!oneInAlarm && wasAlarm) {
                OnStopAlarm();
            }

            wasAlarm = oneInAlarm;

            // Tried in order: an alarmed spawn up to maxMaxUnits every alarmSpawnCooldown, a cone
            // spawn up to maxUnits every spawnCooldown, else a random spawn each tick while below
            // minUnits. A cooldown stamp is updated even when Spawn finds no crossroad.
            if(units.Count < maxMaxUnits && oneInAlarm && Time.time - lastAlarmUnit > alarmSpawnCooldown) {

                lastAlarmUnit = Time.time;

                Spawn(SpawnTypeEnum.InCone, true);
            } else if (units.Count < maxUnits && Time.time - lastUnit > spawnCooldown) {

                lastUnit = Time.time;

                Spawn(SpawnTypeEnum.InCone);

            } else if(units.Count < minUnits) {

                Spawn(SpawnTypeEnum.AnywhereInRadius);

            }

            for (int i = 0; i < units.Count; i++) {
                if (Vector3.Distance(Player.instance.transform.localPosition, units[i].transform.localPosition) > maxRadius) {
                    Destroy(units[i].gameObject);
                    // Stepping i back makes the element shifted into slot i get checked too.
                    units.RemoveAt(i--);
                }
            }

            if(oneInAlarm) {
                Fader.instance.SetMode(Fader.FaderModeEnum.Flares);
            } else {
                Fader.instance.SetMode(Fader.FaderModeEnum.Fader);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    enum SpawnTypeEnum { AnywhereInRadius, InCone, InFront, AtExit }

    class SpawnPoint {
        public Crossroad crossroad;
        public float dot;
        public float distance;
    }

    /// <summary>
    /// Collects crossroads where two streets meet, lying between 70 * distanceModifier and
    /// maxRadius from the player in the ground plane, then picks one by spawn type; returns null
    /// when no candidate passes.
    /// </summary>
    Crossroad GetBestNewUnitCrossroad(SpawnTypeEnum spawnType, float distanceModifier = 1) {

        float minDistance = 70 * distanceModifier;

        Vector2 playerPos = new Vector2(Player.instance.transform.position.x, Player.instance.transform.position.z);
        Vector2 playerForward = Player.instance.MoveVector;
        List<SpawnPoint> points = new List<SpawnPoint>();

        foreach(Street street in GameBehaviour.instance.world.Streets) {
            foreach(Crossroad c in street.Crossroads.Where(c => c.street2 != null)) {
                float distance = Vector2.Distance(c.position, playerPos);
                // Cosine of the angle between the player's movement and the direction to the
                // crossroad; if the move vector is zero, every dot is 0.
                float dot = Vector2.Dot(playerForward, (c.position - playerPos).normalized);

                if(distance >= minDistance && distance < maxRadius) {
                    points.Add(new SpawnPoint {
                        crossroad = c,
                        distance = distance,
                        dot = dot,
                    });
                }
            }
        }

        if(spawnType == SpawnTypeEnum.InFront) {
            if(points.Count == 0) {
                return null;
            }

            // A dot above 0.9 means within about 26 degrees of the movement direction; the nearest
            // such point wins, otherwise the best-aligned one.
            var inFront = points.Where(c => c.dot > 0.9f);

            if (inFront.Count() == 0) {
                return points.OrderByDescending(c => c.dot).FirstOrDefault().crossroad;
            } else {
                return inFront.OrderBy(c => c.distance).FirstOrDefault().crossroad;
            }


        } else if(spawnType == SpawnTypeEnum.InCone) {

            // The threshold is currentCone clamped to 0..0.9; with a zero dot and a threshold of
            // 0, nothing passes and null is returned.
            points = points.Where(c => c.dot > Mathf.Clamp(currentCone, 0, 0.9f)).ToList();

            if(points.Count == 0) {
                return null;
            }

            return points.OrderBy(c => c.distance).FirstOrDefault().crossroad;

        } else {
            if(points.Count == 0) {
                return null;
            }

            // Any other type, AnywhereInRadius and AtExit included, takes a random candidate.
            return points.OrderBy(c => UnityEngine.Random.value).FirstOrDefault().crossroad;
        }


    }

    void Spawn(SpawnTypeEnum spawnType, bool alarmOn = false, float distanceModifier = 1) {

        Crossroad startCrossroad = GetBestNewUnitCrossroad(spawnType, 1);

        if(startCrossroad == null) {
            return;
        }

        GameObject _police = Instantiate(Resources.Load("Game/World/Objects/Prefabs/police"), new Vector3(startCrossroad.position.x, 0.1f, startCrossroad.position.y), Quaternion.identity) as GameObject;
        _police.transform.SetParent(transform);
        Policeman police = _police.GetComponent<Policeman>();

        police.SetStartPosition(startCrossroad);
        if(alarmOn) {
            // Alarmed spawns get three extra seconds of pursuit before they can lose the player.
            police.StartAlarm(3);
        }

        units.Add(police);
    }

    public void Clear() {
        foreach (Policeman _p in units) {
            Destroy(_p.gameObject);
        }

        units.Clear();

        // Runs unconditionally, so the analytics completion event and the source stop happen even
        // when no alarm was active.
        OnStopAlarm();
    }
}
