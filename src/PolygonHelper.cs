using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Geometry helpers for the city generator: segment tests on Vector2 and splitting rectangular
/// blocks along axis-aligned streets.
/// </summary>
public static class PolygonHelper
{
	private const double Epsilon = 1e-10;
	
	/// <summary>
	/// Concatenates the truncated fields with no separator, so different rects can give the same
	/// string: (1, 23, 4, 5) and (12, 3, 4, 5) both give "12345".
	/// </summary>
	public static string Name(this Rect rect)
	{
		return string.Format("{0}{1}{2}{3}", (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
	}

	/// <summary>
	/// True when the point lies within the segment: |point-start| + |end-point| equals |end-start|
	/// only on the segment itself, not on its extension.
	/// </summary>
	public static bool IsPointOnLine(Vector2 start, Vector2 end, Vector2 point)
    {
		Vector2 d1 = (end - start);
		Vector2 d2 = (point - start);
		Vector2 d3 = (end - point);
		
		if (Mathf.Abs(d3.magnitude + d2.magnitude - d1.magnitude) < 0.0001f)
		{
			return true;
		}
       
        return false;
    }
	
	/// <summary>
	/// Returns the two halves of rect on either side of the street's line, or an empty array when
	/// the street does not reach the rect or would leave a zero-size half.
	/// </summary>
	public static Rect[] Split(Rect rect, Street street)
	{
		var a = new Vector2(street.x0, street.y0);
		var b = new Vector2(street.x1, street.y1);

		// The ends are pulled in by 0.01 so a street that only touches the rect's edge at its tip
		// is not counted as crossing it.
		if (street.Horizontal)
		{
			a += new Vector2(0.01f, 0f);
			b -= new Vector2(0.01f, 0f);
		}

		if (!street.Horizontal)
		{
			a += new Vector2(0f, 0.01f);
			b -= new Vector2(0f, 0.01f);
		}
		
		
		bool i1 = LineSegementsIntersect(a, b, new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y));
		bool i2 = LineSegementsIntersect(a, b, new Vector2(rect.x, rect.y), new Vector2(rect.x, rect.y + rect.height));
		bool i3 = LineSegementsIntersect(a, b, new Vector2(rect.x , rect.y + rect.height), new Vector2(rect.x + rect.width, rect.y + rect.height));
		bool i4 = LineSegementsIntersect(a, b, new Vector2(rect.x + rect.width, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height));

		// A street lying wholly inside the rect touches no edge, so containment of either end also
		// counts as a hit.
		if (!i1 && !i2 && !i3 && !i4 && !rect.Contains(a) && !rect.Contains(b))
		{
			return new Rect[] { };
		}
		
		Rect[] result = new Rect[2];
		if (street.Horizontal)
		{
			// The cut uses street.y1 (or x1 below), which equals the fixed coordinate of an
			// axis-aligned street.
			result[0] = new Rect(rect.x, rect.y, rect.width, street.y1 - rect.y);
			result[1] = new Rect(rect.x, street.y1, rect.width, rect.height - result[0].height);
		}
		else
		{
			result[0] = new Rect(rect.x, rect.y, street.x1 - rect.x, rect.height);
			result[1] = new Rect(street.x1, rect.y, rect.width - result[0].width, rect.height);
		}

		// A street running along the rect's own edge would give a zero-width half. Such a cut is
		// treated as no split.
		if (result[0].width == 0 || result[0].height == 0 || result[1].width == 0 || result[1].height == 0)
		{
			return new Rect[]{ };
		}
		
		return result;
	}
	
	/// <summary>
	/// 2D cross product with the sign order o x v, which is the negation of v x o. The segment test
	/// below only uses it in ratios and zero checks, so the sign cancels out.
	/// </summary>
	public static double Cross(this Vector2 v, Vector2 o)
	{
		return o.x * v.y - o.y * v.x;
	}

	public static double Mul(this Vector2 v, Vector2 w)
	{
		return v.x * w.x + v.y * w.y;
	}
	
	/// <summary>
	/// Tolerance for treating a cross or dot product as zero in the parallel and collinear tests.
	/// </summary>
	public static bool IsZero(this double d)
	{
		return Math.Abs(d) < PolygonHelper.Epsilon;
	}

	public static bool LineSegementsIntersect(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2)
	{
		Vector2 vector2;
		return PolygonHelper.LineSegementsIntersect(ps1, pe1, ps2, pe2, out vector2, false);
	}

	/// <summary>
	/// Standard parametric segment test: p + t r = q + u s, where a hit needs both t and u within
	/// [0, 1]. Endpoints count, so segments that only touch at a tip intersect. Collinear overlap
	/// counts only when requested.
	/// </summary>
	public static bool LineSegementsIntersect(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out Vector2 intersection, bool considerCollinearOverlapAsIntersect = false)
	{
		intersection = new Vector2();

		var r = p2 - p;
		var s = q2 - q;
		var rxs = r.Cross(s);
		var qpxr = (q - p).Cross(r);

		// If r x s = 0 and (q - p) x r = 0, then the two lines are collinear.

		if (rxs.IsZero() && qpxr.IsZero())
		{
			// 1. If either  0 <= (q - p) * r <= r * r or 0 <= (p - q) * s <= * s
			// then the two lines are overlapping,
			if (considerCollinearOverlapAsIntersect)
				if ((0 <= (q - p).Mul(r) && (q - p).Mul(r) <= r.Mul(r)) || (0 <= (p - q).Mul(s) && (p - q).Mul(s) <= s.Mul(s)))
					return true;

			// 2. If neither 0 <= (q - p) * r = r * r nor 0 <= (p - q) * s <= s * s
			// then the two lines are collinear but disjoint.
			// No need to implement this expression, as it follows from the expression above.
			return false;
		}

		// 3. If r x s = 0 and (q - p) x r != 0, then the two lines are parallel and non-intersecting.
		if (rxs.IsZero() && !qpxr.IsZero())
			return false;

		// t = (q - p) x s / (r x s)
		var t = (q - p).Cross(s) / rxs;

		// u = (q - p) x r / (r x s)

		var u = (q - p).Cross(r) / rxs;

		// 4. If r x s != 0 and 0 <= t <= 1 and 0 <= u <= 1
		// the two line segments meet at the point p + t r = q + u s.
		if (!rxs.IsZero() && (0 <= t && t <= 1) && (0 <= u && u <= 1))
		{
			// We can calculate the intersection point using either t or u.
			intersection = p + r * (float)t;

			// An intersection was found.
			return true;
		}

		// 5. Otherwise, the two line segments are not parallel but do not intersect.
		return false;
	}

}
