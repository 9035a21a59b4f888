/*
 * Builds a small street grid in code and drives a unit across it frame by frame. It checks
 * turning, remembered turn requests, stopping at a dead end, and reversing. Cross links streets
 * through shared crossroads, and Until pumps engine frames until a condition holds.
 */
using System;
using UnityEngine;
using Xunit;

public class MovesTests
{
    /// <summary>
    /// Adds each intersection point to both streets, so either street can route a unit onto the
    /// other; streets that do not meet are skipped. Returns the first street so a street can be
    /// built and linked in one expression.
    /// </summary>
    static Street Cross(Street street, params Street[] others)
    {
        foreach (var other in others)
        {
            Vector2 point;
            if (street.DoesIntersect(other, out point))
            {
                street.AddCrossroad(point, other);
                other.AddCrossroad(point, street);
            }
        }
        return street;
    }

    static void Until(Func<bool> done)
    {
        // The wait is capped at 3000 frames and the condition is asserted afterwards, so a unit
        // that never arrives fails the test instead of hanging it.
        for (var i = 0; i < 3000 && !done(); i++)
        {
            Engine.Frame();
        }
        Assert.True(done());
    }

    [Fact]
    public void Unit_TurnsWhereItCan_KeepsTheRequestAcrossCrossroadsWithoutIt_StopsAtADeadEnd()
    {
        // Binding scene 99 to a loader that does nothing gives the test a scene holding only what
        // it creates itself.
        Engine.Scenes[99] = () => { };
        Engine.LoadScene(99);
        var v1 = new Street(2, 50, 50, -50, 50, Street.StreetSize.Street);
        var v2 = new Street(3, 100, 100, 0, 50, Street.StreetSize.Street);
        var h = Cross(new Street(1, 0, 150, 0, 0, Street.StreetSize.Street), v1, v2);
        var unit = new GameObject("unit").AddComponent<BaseUnit>();
        unit.SetStartPosition(h.Crossroads[0]);
        Assert.Empty(BaseUnit.GetAvailableMovesOnStreet(v2, new Vector2(100, 50)).FindAll(c => c.position.y > 50));
        Assert.Equal(new Vector2(50, 0), BaseUnit.GetNextCrossRoad(h.Crossroads[0], Vector2.right).position);
        Assert.Null(BaseUnit.GetNextCrossRoad(h.Crossroads[0], Vector2.up));

        unit.SetNextMoveVector(Vector2.right);
        Until(() => unit.startCrossroad.position == new Vector2(50, 0));
        Assert.Equal(new Vector2(100, 0), unit.endCrossroad.position);
        Assert.Equal(250f, unit.distancePassed, 0);

        // The down request is made before the crossroad at x=100, and the unit does not turn
        // there: it keeps the request, heads on to x=150, and the request only clears once the
        // unit stops at that dead end.
        unit.SetNextMoveVector(Vector2.down);
        Until(() => unit.startCrossroad.position == new Vector2(100, 0));
        Assert.Equal(new Vector2(150, 0), unit.endCrossroad.position);
        Assert.Equal(Vector2.down, unit.NextMoveVector);
        Until(() => unit.position == 1f && unit.NextMoveVector == Vector2.zero);
        Engine.Frame();
        Assert.Equal(new Vector2(150, 0), unit.endCrossroad.position);
        Assert.Equal(new Vector2(150, 0), unit.Position2d);

        unit.SetStartPosition(h.Crossroads[0]);
        unit.SetNextMoveVector(Vector2.right);
        Engine.Frame();
        unit.SetNextMoveVector(Vector2.up);
        Until(() => unit.endCrossroad.position == new Vector2(50, 50));
        Engine.Frame();
        Assert.Equal(new[] { v1 }, unit.Streets);
        // Reverse makes the crossroad just left the new target. The unit then carries on past it,
        // down the same street, to its far end.
        unit.Reverse();
        Assert.Equal(new Vector2(50, 0), unit.endCrossroad.position);
        Until(() => unit.startCrossroad.position == new Vector2(50, 0));
        Assert.Equal(new Vector2(50, -50), unit.endCrossroad.position);
    }
}
