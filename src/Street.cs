/*
 * Holds one axis-aligned road segment from (x0,y0) to (x1,y1) in the city plane together with its
 * crossroads, and derives the measures used to place its prefab. The constructor seeds the
 * crossroad list with both endpoints; AddCrossroad later records the street met at a point,
 * reusing any entry within 0.001 units so a junction at an endpoint is not duplicated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Street
{
	public enum StreetSize
	{
		lane,
		Street,
		Magistral,
		Highway
	}
	
	public StreetSize	size;
	
	public float		x0;
	public float		x1;
	public float		y0;
	public float		y1;
	
	public int			id;

	List<Crossroad>		crossroads;
	
	public Street(int id, float x0, float x1, float y0, float y1, StreetSize size)
	{
		this.id = id;
		this.crossroads = new List<Crossroad>();
		this.crossroads.Add(new Crossroad(this, null, new Vector2(x0, y0)));
		this.crossroads.Add(new Crossroad(this, null, new Vector2(x1, y1)));
		
		this.x0 = x0;
		this.x1 = x1;
		this.y0 = y0;
		this.y1 = y1;
		this.size = size;
	}

	public List<Crossroad> Crossroads
	{
		get { return this.crossroads;  }
	}
	
	public void AddCrossroad(Vector2 position, Street street)
	{
		var crossroad = crossroads.FirstOrDefault(c => Vector2.Distance(position, c.position) < 0.001f);
		if (crossroad != null)
		{
			crossroad.street2 = street;
		}
		else
		{
			this.crossroads.Add(new Crossroad(this, street, position));	
		}
	}

	/// <summary>
	/// Tests the given street as the first segment against this one; collinear overlap is not
	/// counted, so a street checked against itself yields false.
	/// </summary>
	public bool DoesIntersect(Street street, out Vector2 position)
	{
		return PolygonHelper.LineSegementsIntersect(new Vector2(street.x0, street.y0), new Vector2(street.x1, street.y1),
			new Vector2(this.x0, this.y0), new Vector2(this.x1, this.y1), out position);
	}
	
	public bool HasPoint(Vector2 point)
    {
       	return PolygonHelper.IsPointOnLine(new Vector2(this.x0, this.y0), new Vector2(this.x1, this.y1), point);
    }
	
	public bool Horizontal
	{
		get { return this.y1 == this.y0; }
	}
	
	public float Length
	{
		get 
		{ 
			return (new Vector2(x1, y1) - new Vector2(x0, y0)).magnitude / 10f;
		}
	}
	
	public float Width
	{
		get { return GetWidth(this.size); }
	}

	public Vector3 Center
	{
		get
		{
			var d = new Vector3(x1, y1) - new Vector3(x0, y0);
			// The plane's y becomes the world z, with the road lifted to 0.1.
			return new Vector3(x0 + d.x * 0.5f, 0.1f, y0 + d.y * 0.5f);
		}
	}

	/// <summary>
	/// Width grows linearly with the enum value: lane 0.05, Street 0.1, Magistral 0.15, Highway
	/// 0.2.
	/// </summary>
	public static float GetWidth(StreetSize size)
	{
		return Mathf.Pow((int)size + 1, 1) * 0.05f;
	}
	
	public static float GetBuildingsPadding()
	{
		return GetWidth(StreetSize.Highway) * 30;
	}
	
	
	public override string ToString()
	{
		return string.Format("Street[id={0}, x0={1}, y0={2}, x1={3}, y1={4}]", id, x0, y0, x1, y1);
	}
}
