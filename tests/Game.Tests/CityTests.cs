using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs seeded city generation and checks its geometry. One world is generated from a seed; its
/// streets and buildings are compared as text for repeatability, then checked for highways crossing
/// the map, crossroads at every end and crossing, and plots tiling the map without overlap. Smaller
/// tests call the segment-intersection, rectangle-split, nearest-crossroad and crossroad-merge code
/// directly with hand-picked numbers. The assembly attribute runs test classes one at a time, since
/// GameTest-based tests reset shared statics such as the PlayerPrefs path.
/// </summary>
public class CityTests
{
    static World Generate(int seed)
    {
        var world = new World(800, 1000, 800, 1000, seed);
        world.Generate();
        return world;
    }

    static string Layout(World world)
    {
        return string.Join(";", world.Streets.Select(s => s + " " + s.size)) + "|" + string.Join(";", world.Buildings.Select(b => b.GetId()));
    }

    [Fact]
    public void G1_SameSeedSameCity_HighwaysCrossTheMap_CrossroadsHoldEndsAndCrossings()
    {
        var world = Generate(1798311006);
        // Equal layout text for equal seeds and different text for another seed means generation
        // depends on the seed alone, with nothing taken from the clock or shared state.
        Assert.Equal(Layout(world), Layout(Generate(1798311006)));
        Assert.NotEqual(Layout(world), Layout(Generate(42)));

        var highways = world.Streets.Where(s => s.size == Street.StreetSize.Highway).ToList();
        Assert.Contains(highways, s => s.Horizontal);
        Assert.Contains(highways, s => !s.Horizontal);
        foreach (var h in highways)
        {
            var from = h.Horizontal ? h.x0 : h.y0;
            var to = h.Horizontal ? h.x1 : h.y1;
            Assert.True(from < -(h.Horizontal ? world.HSize : world.VSize) / 2 && to > (h.Horizontal ? world.HSize : world.VSize) / 2);
        }
        // Enum.GetValues<T> lists every StreetSize value, so the generated city must hold at least
        // one street of each size.
        Assert.All(Enum.GetValues<Street.StreetSize>(), size => Assert.Contains(world.Streets, s => s.size == size));

        foreach (var street in world.Streets)
        {
            // Both ends of every street must be among its crossroads, matched by exact equality
            // rather than by the 0.001 tolerance used for crossings.
            Assert.Contains(street.Crossroads, c => c.position == new Vector2(street.x0, street.y0));
            Assert.Contains(street.Crossroads, c => c.position == new Vector2(street.x1, street.y1));
            foreach (var other in world.Streets)
            {
                Vector2 point;
                if (street.DoesIntersect(other, out point))
                {
                    Assert.Contains(street.Crossroads, c => Vector2.Distance(c.position, point) < 0.001f);
                    // HasPoint must accept the crossing point but reject a point one unit off on
                    // both axes.
                    Assert.True(street.HasPoint(point) && !street.HasPoint(point + Vector2.one));
                }
            }
        }
        Assert.True(world.Buildings.Count > 100);
    }

    [Fact]
    public void Blocks_TileTheMapWithoutOverlapAndNoLongPlots()
    {
        var world = Generate(7);
        var area = world.Buildings.Sum(b => b.width * b.height);
        // The building areas must sum to within 1% of HSize times VSize, so the plots cover the
        // map with almost nothing left over.
        Assert.InRange(area, world.HSize * world.VSize * 0.99f, world.HSize * world.VSize * 1.01f);
        // No plot may be more than twice as long as it is wide: a 30 by 60 plot passes, but 30 by
        // 61 fails.
        Assert.All(world.Buildings, b => Assert.True(b.width / b.height <= 2 && b.height / b.width <= 2));
        var sorted = world.Buildings.OrderBy(b => b.x).ToList();
        for (var i = 0; i < sorted.Count; i++)
        {
            // With plots sorted by x, the inner loop stops at the first plot starting at or right
            // of plot i's right edge, so only plots whose x ranges overlap get compared.
            for (var j = i + 1; j < sorted.Count && sorted[j].x < sorted[i].xMax; j++)
            {
                // Plot i is shrunk by 0.01 on each side before the test, so neighbours that only
                // share an edge do not count as overlapping.
                Assert.False(new Rect(sorted[i].x + 0.01f, sorted[i].y + 0.01f, sorted[i].width - 0.02f, sorted[i].height - 0.02f).Overlaps(sorted[j]));
            }
        }
    }

    [Fact]
    public void NearestCrossroad_IsTheClosestOfAllStreets()
    {
        var world = Generate(3);
        var point = new Vector2(12, -34);
        var nearest = world.GetNearestCrossRoad(point);
        // Distances are compared instead of crossroads, so a tie between equally near crossroads
        // still passes.
        Assert.Equal(world.Streets.SelectMany(s => s.Crossroads).Min(c => Vector2.Distance(c.position, point)), Vector2.Distance(nearest.position, point));
        // A world that was built but never generated has no crossroads and must give null.
        Assert.Null(new World(100, 100, 100, 100, 1).GetNearestCrossRoad(point));
    }

    [Fact]
    public void Segments_IntersectOnCrossingAndTouch_NotWhenParallel_CollinearOnlyWhenAsked()
    {
        Vector2 point;
        Assert.True(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(5, -5), new Vector2(5, 5), out point));
        Assert.Equal(new Vector2(5, 0), point);
        // Touching counts: the second segment starts exactly at the first one's end point.
        Assert.True(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 0), new Vector2(10, 5)));
        Assert.False(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(11, -5), new Vector2(11, 5)));
        Assert.False(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, 1), new Vector2(10, 1)));
        // Overlapping collinear segments are reported only when the final argument asks for it.
        Assert.False(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(5, 0), new Vector2(15, 0)));
        Assert.True(PolygonHelper.LineSegementsIntersect(new Vector2(0, 0), new Vector2(10, 0), new Vector2(5, 0), new Vector2(15, 0), out point, true));
    }

    [Fact]
    public void Split_CutsAtTheStreet_NotAtAnEdgeOrOutside()
    {
        var rect = new Rect(0, 0, 100, 50);
        var halves = PolygonHelper.Split(rect, new Street(1, 30, 30, -10, 60, Street.StreetSize.lane));
        // A vertical lane at x = 30 from y -10 to 60 crosses the whole 100 by 50 rectangle,
        // leaving a 30-wide left part and a 70-wide right part, so the numbers after the id are
        // x0, x1, y0, y1.
        Assert.Equal(new[] { new Rect(0, 0, 30, 50), new Rect(30, 0, 70, 50) }, halves);
        halves = PolygonHelper.Split(rect, new Street(2, -10, 110, 20, 20, Street.StreetSize.lane));
        Assert.Equal(new[] { new Rect(0, 0, 100, 20), new Rect(0, 20, 100, 30) }, halves);
        // A lane at x = 40 that spans only y 10 to 20 still gives two pieces.
        Assert.Equal(2, PolygonHelper.Split(rect, new Street(3, 40, 40, 10, 20, Street.StreetSize.lane)).Length);
        Assert.Empty(PolygonHelper.Split(rect, new Street(4, 0, 0, -10, 60, Street.StreetSize.lane)));
        Assert.Empty(PolygonHelper.Split(rect, new Street(5, 130, 130, -10, 60, Street.StreetSize.lane)));
        // A lane at x = 30 from y 50 to 90 only touches the top edge at y = 50, so nothing is
        // split.
        Assert.Empty(PolygonHelper.Split(rect, new Street(6, 30, 30, 50, 90, Street.StreetSize.lane)));
    }

    [Fact]
    public void Crossroads_MergeWithinAThousandth()
    {
        var street = new Street(1, 0, 100, 0, 0, Street.StreetSize.Street);
        var other = new Street(2, 0, 0, -50, 50, Street.StreetSize.lane);
        street.AddCrossroad(new Vector2(0.0005f, 0), other);
        street.AddCrossroad(new Vector2(50, 0), other);
        // The point at x = 0.0005 lies within 0.001 of the start crossroad and merges into it, so
        // only the crossroad at 50 is added to the two street ends.
        Assert.Equal(3, street.Crossroads.Count);
        // The merged end crossroad records the new street as street2.
        Assert.Same(other, street.Crossroads[0].street2);
        // The new crossroad at x = 50 comes third, after both ends, even though it lies between
        // them.
        Assert.Equal(new Vector2(50, 0), street.Crossroads[2].position);
    }
}
