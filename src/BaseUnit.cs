/*
 * Moves a unit over a grid of crossroads joined by horizontal or vertical streets. A leg runs from
 * startCrossroad to endCrossroad, and position is the fraction of it travelled, from 0 to 1; a
 * parked unit has both ends equal. Each Update advances position by speed and places the
 * transform. On reaching 1 it calls FinishedMove and CalcNextCrossroad, which turns toward
 * nextMoveVector or else keeps going straight. Subclasses steer through SetNextMoveVector and the
 * virtual hooks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseUnit : MonoBehaviour 
{
    public Crossroad startCrossroad;
    public Crossroad endCrossroad;
    public float speed = 8f;
    public float position;
    public float distancePassed;
    [SerializeField] public bool rotated = true;
    [SerializeField] public float up = 0.1f;

    private bool stop;

    public Vector2 MoveVector
    {
        get
        {
            if (startCrossroad == null || endCrossroad == null)
            {
                return Vector2.zero;
            }
            return (endCrossroad.position - startCrossroad.position).normalized;
        }
    }

    public Vector2 Position2d
    {
        get
        {
            return new Vector2(transform.localPosition.x, transform.localPosition.z);
        }
    }

    /// <summary>
    /// Mid-leg this is the one street both ends share, or null if they share none; on a crossroad
    /// it is every street through it, one or two.
    /// </summary>
    public Street[] Streets
    {
        get
        {
            if (position > 0f && position < 1f)
            {
                if (startCrossroad.street1 == endCrossroad.street1 || startCrossroad.street1 == endCrossroad.street2)
                {
                    return new[] { startCrossroad.street1 };
                }
                if (startCrossroad.street2 == endCrossroad.street1 || startCrossroad.street2 == endCrossroad.street2)
                {
                    return new[] { startCrossroad.street2 };
                }

                return null;
            }

            if (CurrentCrossroad.street2 != null)
            {
                return new[] { CurrentCrossroad.street1, CurrentCrossroad.street2 };
            }
            return new[] { CurrentCrossroad.street1 };
        }
    }

    /// <summary>
    /// Equal ends send Update into its parked branch, which snaps the transform onto the crossroad
    /// and tries to pick a leg.
    /// </summary>
    public void SetStartPosition(Crossroad crossroad)
    {
        position = 1f;
        startCrossroad = crossroad;
        endCrossroad = crossroad;
        Update();
    }

    public static IEnumerable<Crossroad> GetAvailableMoves(Crossroad crossroad)
    {
        List<Crossroad> crossroads = new List<Crossroad>();
        if (crossroad.street1 != null)
        {
            crossroads.AddRange(GetAvailableMovesOnStreet(crossroad.street1, crossroad.position));
        }
        if (crossroad.street2 != null)
        {
            crossroads.AddRange(GetAvailableMovesOnStreet(crossroad.street2, crossroad.position));
        }
        return crossroads;
    }

    /// <summary>
    /// Finds the nearest crossroad on each side of position along the street's axis, so the result
    /// has at most two entries; the 0.001 margin excludes the crossroad at position itself.
    /// </summary>
    public static List<Crossroad> GetAvailableMovesOnStreet(Street street, Vector2 position)
    {
        List<Crossroad> crossroads = new List<Crossroad>();
        if (street.Horizontal)
        {
            var cr = street.Crossroads.Where(c => c.position.x > position.x + 0.001f)
                .OrderBy(c => Vector2.Distance(c.position, position)).FirstOrDefault();
            if (cr != null)
            {
                crossroads.Add(cr);
            }
            cr = street.Crossroads.Where(c => c.position.x < position.x - 0.001f)
                .OrderBy(c => Vector2.Distance(c.position, position)).FirstOrDefault();
            if (cr != null)
            {
                crossroads.Add(cr);
            }
        }
        else
        {
            var cr = street.Crossroads.Where(c => c.position.y > position.y + 0.001f)
                .OrderBy(c => Vector2.Distance(c.position, position)).FirstOrDefault();
            if (cr != null)
            {
                crossroads.Add(cr);
            }
            cr = street.Crossroads.Where(c => c.position.y < position.y - 0.001f)
                .OrderBy(c => Vector2.Distance(c.position, position)).FirstOrDefault();
            if (cr != null)
            {
                crossroads.Add(cr);
            }
        }
        return crossroads;
    }

    public static Crossroad GetNextCrossRoad(Crossroad crossroad, Vector3 direction)
    {
        var availableMoves = GetAvailableMoves(crossroad);
        // A neighbour is accepted only if its direction matches within a dot product of 0.999, so
        // (1, 0) picks the neighbour straight to the right and diagonals pick none.
        return availableMoves.FirstOrDefault(c => Vector2.Dot((c.position - crossroad.position).normalized, direction.normalized) > .999f);
    }

    protected Crossroad CurrentCrossroad
    {
        get
        {
            // These are exact comparisons: only the clamped values 0 and 1 count as being on a
            // crossroad, so mid-leg this returns null.
            if (position == 0f)
            {
                return startCrossroad;
            }
            if (position == 1f)
            {
                return endCrossroad;
            }
            return null;
        }
    }

    protected Vector2 nextMoveVector;

    public Vector2 NextMoveVector
    {
        get
        {
            return nextMoveVector;
        }
    }

    protected virtual void Update()
    {
        if (endCrossroad == startCrossroad)
        {
            transform.localPosition = new Vector3(startCrossroad.position.x, 0.1f, startCrossroad.position.y);
            CalcNextCrossroad();
            return;
        }

        if (stop)
        {
            return;
        }

        var deltaVector = (endCrossroad.position - startCrossroad.position);
        var direction = deltaVector.normalized;
        var deltaSpeed = speed * Time.deltaTime;


        //auto fit position to moveVector. Required fix for player and police controller
        var newVector = deltaVector * position + direction * deltaSpeed;
        var newPosition = Mathf.Clamp01(newVector.magnitude / deltaVector.magnitude);
        
        var newPos = startCrossroad.position + deltaVector * position;
        transform.localPosition = new Vector3(newPos.x, up, newPos.y);

        if (rotated)
        {
            transform.localRotation = Quaternion.LookRotation(new Vector3(direction.x, 0, direction.y));
        }

        var oldPosition = position;

        position = newPosition;
        distancePassed += deltaVector.magnitude * Mathf.Abs(oldPosition - newPosition) * 5f;
        // FinishedMove fires only on the frame position first reaches 1, while CalcNextCrossroad
        // runs on every frame spent at 1, so a unit waiting at a crossroad leaves as soon as a
        // direction is set.
        if (newPosition == 1f && oldPosition < 1f)
        {
            FinishedMove();
        }
        if (newPosition == 1f)
        {
            CalcNextCrossroad();
        }
    }

    protected virtual void FinishedMove()
    {
        // With no queued direction, the current leg's direction is queued so the unit carries on
        // straight.
        if (nextMoveVector.sqrMagnitude == 0)
        {
            nextMoveVector = (endCrossroad.position - startCrossroad.position).normalized;
        }
    }

    protected virtual void CalcNextCrossroad()
    {
        if (nextMoveVector.magnitude == 0)
        {
            return;
        }

        var newCrossRoad = GetNextCrossRoad(CurrentCrossroad, nextMoveVector);

        // A blocked turn falls back to going straight; if that is blocked too, the unit stays at
        // the crossroad with its queue cleared.
        if (newCrossRoad == null)
        {
            var curMoveVector = (endCrossroad.position - startCrossroad.position).normalized;
            newCrossRoad = GetNextCrossRoad(CurrentCrossroad, curMoveVector);
            if (newCrossRoad == null)
            {
                nextMoveVector = Vector2.zero;
                return;
            }
        }
        else
        {
            // A taken turn is consumed; a straight fallback leaves the request queued for the next
            // crossroad.
            nextMoveVector = Vector2.zero;
        }
        startCrossroad = CurrentCrossroad;
        endCrossroad = newCrossRoad;
        position = 0f;
    }

    public void Stop()
    {
        stop = true;
    }

    public void Reverse()
    {
        stop = false;
        var end = endCrossroad;
        endCrossroad = startCrossroad;
        startCrossroad = end;
        // The travelled fraction becomes the remaining one; the cap below 1 keeps the reversed leg
        // from counting as finished, so 0 becomes 0.9999 rather than 1.
        position = Mathf.Clamp(1 - position, 0, .9999f);
        nextMoveVector = Vector2.zero;
    }

    public virtual void SetNextMoveVector(Vector2 direction)
    {
        stop = false;
        nextMoveVector = direction;
    }
}
