/*
 * Builds a procedural city from one seeded generator and turns it into Unity objects. Generate
 * lays a highway grid reaching 1% past the city extent, grows ever smaller roads perpendicular to
 * existing ones, then Calculate records crossroads and cuts the city into lots. Render rebuilds
 * the scene from streets and lots; it draws from the same generator, so a seed reproduces heights
 * and prefab picks only when Generate ran first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class World
{
	private Random rnd;
	
	List<Street> streets;
	List<Rect> buildings;
	
	float hSize;
	float vSize;
	
	/// <summary>
	/// Lot area from which a lot renders as a park; SplitRectangles stops cutting by area here,
	/// though a lot over 2:1 is still cut.
	/// </summary>
	public const int parkSquareStartsFrom = 5000;
	/// <summary>
	/// Serves as highway spacing bound, as least offset between a highway and the one a magistral
	/// reaches, and as most offset for lanes.
	/// </summary>
	public const float minHighwayDistance = 80f;
	public const float maxHighwayDistance = 200f;
	
	private GameObject attachedGo;
	
	public World(float hSizeMin, float hSizeMax, float vSizeMin, float vSizeMax, int? seed = null)
	{
		if (seed.HasValue)
		{
			this.Seed = seed.Value;
		}
		else
		{
			this.Seed = new Random().Next(Int32.MinValue, Int32.MaxValue);
		}

		this.rnd = new Random(this.Seed);
		
		this.buildings = new List<Rect>();
		this.streets = new List<Street>();
		
		hSize = RndRange(hSizeMin, hSizeMax);
		vSize = RndRange(vSizeMin, vSizeMax);
	}
	
	public int Seed { get; private set; }
	public float HSize { get { return this.hSize; } }
	public float VSize { get { return this.vSize; } }

	public List<Street> Streets { get { return streets; } }
	public List<Rect> Buildings { get { return buildings; } }
	
	float RndRange(float min, float max)
	{
		return (float)(min + this.rnd.NextDouble() * (max - min));
	}

	float RndValue()
	{
		return (float)this.rnd.NextDouble();
	}
	
	public void Generate()
	{
		// The first highway lands 40 to 80 in from the edge, later ones 80 to 200 apart. With
		// hSize 500: h=-250, step 60 gives x=-190, steps 150 and 120 give -40 and 80, and a step
		// of 190 would reach 270 > 250, ending the loop.
		for (float h = -hSize / 2, hStep = RndRange(40, minHighwayDistance); h + hStep < hSize / 2; h += hStep, hStep = RndRange(minHighwayDistance, maxHighwayDistance))
		{
			var street = new Street(this.rnd.Next(), h + hStep, h + hStep, -vSize / 2 * 1.01f, vSize / 2 * 1.01f, Street.StreetSize.Highway);
			streets.Add(street);
		}
		
		for (float v = -vSize / 2, vStep = RndRange(40, minHighwayDistance); v + vStep < vSize / 2; v += vStep, vStep = RndRange(minHighwayDistance, maxHighwayDistance))
		{
			var street = new Street(this.rnd.Next(), -hSize / 2 * 1.01f, hSize / 2 * 1.01f, v + vStep, v + vStep, Street.StreetSize.Highway);
			streets.Add(street);
		}

		// Highways nearest the centre go first, so their roads claim space before the overlap test
		// rejects later near-duplicates.
		var verticalHighways = this.streets.Where(s => s.size == Street.StreetSize.Highway && !s.Horizontal).OrderBy(s => Mathf.Abs(s.x0)).ToArray();
		var horizontalHighways = this.streets.Where(s => s.size == Street.StreetSize.Highway && s.Horizontal).OrderBy(s => Mathf.Abs(s.y0)).ToArray();
		
		foreach (var vHighway in verticalHighways)
		{
			// Horizontal magistrals are spaced 20 to 40 along the base, vertical ones 20 to 100,
			// each reaching a highway 80 to 400 away.
			GenerateHorizontalRoad(vHighway, Street.StreetSize.Magistral, 20, 40, minHighwayDistance, 400, 0f);
		}

		foreach (var hHighway in horizontalHighways)
		{
			GenerateVerticalRoad(hHighway, Street.StreetSize.Magistral, 20, 100, minHighwayDistance, 400, 0f);
		}

		// Size above Street takes in magistrals and highways alike, so highways also sprout
		// streets here.
		var verticalMagistrals = this.streets.Where(s => s.size > Street.StreetSize.Street && !s.Horizontal).OrderBy(s => Mathf.Abs(s.x0)).ToArray();
		var horizontalMagistrals = this.streets.Where(s => s.size > Street.StreetSize.Street && s.Horizontal).OrderBy(s => Mathf.Abs(s.y0)).ToArray();

		foreach (var vMagistral in verticalMagistrals)
		{
			GenerateHorizontalRoad(vMagistral, Street.StreetSize.Street, 20, 40, 0, maxHighwayDistance, 0f);
		}

		foreach (var hMagistral in horizontalMagistrals)
		{
			GenerateVerticalRoad(hMagistral, Street.StreetSize.Street, 20, 40, 0, maxHighwayDistance, 0f);
		}

		// Lanes grow off every road but lanes, in shuffled order, with a 20% chance per base road
		// that all its lanes become dead ends.
		var verticalStreets = this.streets.Where(s => s.size > Street.StreetSize.lane && !s.Horizontal).OrderBy(s => this.RndValue()).ToArray();
		var horizontalStreets = this.streets.Where(s => s.size > Street.StreetSize.lane && s.Horizontal).OrderBy(s => this.RndValue()).ToArray();
		
		foreach (var road in verticalStreets)
		{
			GenerateHorizontalRoad(road, Street.StreetSize.lane, 10, 20, 8, minHighwayDistance, 0.2f);
		}

		foreach (var hStreet in horizontalStreets)
		{
			GenerateVerticalRoad(hStreet, Street.StreetSize.lane, 10, 20, 8, minHighwayDistance, 0.2f);
		}
		
		Calculate();
	}
	
	/// <summary>
	/// Steps along a horizontal base street and, at each x, picks at random another street of the
	/// base's size and orientation that spans x and lies more than minLength and less than
	/// maxLength away in y, then adds a vertical road of the given size between them.
	/// </summary>
	public void GenerateVerticalRoad(Street street, Street.StreetSize size, float minDistance, float maxDistance, float minLength, float maxLength, float deadEndChance = 0)
	{
		float x = street.x0 + RndRange(minDistance, maxDistance);
		bool deadEnd = false;
		if (RndValue() < deadEndChance)
		{
			deadEnd = true;
		}
		
		while (x < street.x1 - minDistance)
		{
			Street otherStreet = null;
			IEnumerable<Street> sq = this.streets.Where(
					s => s != street && s.size == street.size 
					&& x > s.x0 && x < s.x1 
					&& s.Horizontal == street.Horizontal
					&& Mathf.Abs(street.y0 - s.y0) > minLength 
					&& Mathf.Abs(street.y0 - s.y0) < maxLength 
				 );


			otherStreet = sq.OrderBy(s => RndValue()).FirstOrDefault();
	
			if (otherStreet != null)
			{
				// For a horizontal partner y1 equals its y0, so this spans base to partner; the
				// swap makes y0 the lower end.
				float y0 = street.y0;
				float y1 = otherStreet.y1;
				if (y0 > y1)
				{
					float t = y0;
					y0 = y1;
					y1 = t;
				}

				if (deadEnd)
				{
					// A dead end drops a quarter of the span from one random end: 0 to 100 becomes
					// 0 to 75 or 25 to 100.
					if (RndValue() < 0.5f)
					{
						y1 -= Mathf.Abs((y1 - y0) / 4);
					}
					else
					{
						y0 += Mathf.Abs((y1 - y0) / 4);
					}
				}
				
				// Rejected when out of bounds or when its minDistance-wide band, padded 0.1 at
				// both ends, overlaps an existing vertical street's band, i.e. closer than
				// minDistance with overlapping spans. A rejection moves x on by half of
				// minDistance and retries with a fresh random partner.
				if (y0 < -vSize/2 || y1 > vSize / 2 || this.streets.Any(s => new Rect(s.x0 - minDistance / 2, s.y0, minDistance, s.y1 - s.y0).Overlaps(new Rect(x - minDistance / 2, y0 - 0.1f, minDistance, (y1 - y0) + 0.2f))))
				{
					x += minDistance * 0.5f;
					continue;
				}
				
				var newStreet = new Street(this.rnd.Next(), x, x, y0, y1, size);
				streets.Add(newStreet);
			}
			
			x += RndRange(minDistance, maxDistance);
		}
	}	
	

	/// <summary>
	/// Mirrors GenerateVerticalRoad for a vertical base street: steps in y and links it to a
	/// vertical partner of the base's size lying between minLength and maxLength away in x.
	/// </summary>
	public void GenerateHorizontalRoad(Street street, Street.StreetSize size, float minDistance, float maxDistance, float minLength, float maxLength, float deadEndChance = 0)
	{
		float y = street.y0 + RndRange(minDistance, maxDistance);
		bool deadEnd = false;
		if (RndValue() < deadEndChance)
		{
			deadEnd = true;
		}
		while (y < street.y1 - minDistance)
		{
			Street otherStreet = null;
			IEnumerable<Street> sq = this.streets.Where(
					s => s != street && s.size == street.size 
					&& y > s.y0 && y < s.y1 
					&& s.Horizontal == street.Horizontal
					&& Mathf.Abs(street.x0 - s.x0) > minLength 
					&& Mathf.Abs(street.x0 - s.x0) < maxLength 
				 );

			otherStreet = sq.OrderBy(s => RndValue()).FirstOrDefault();
			if (otherStreet != null)
			{
				float x0 = street.x0;
				float x1 = otherStreet.x1;
				if (x0 > x1)
				{
					float t = x0;
					x0 = x1;
					x1 = t;
				}
				
				// Here a dead end keeps only one half: 0 to 100 becomes 0 to 50 or 50 to 100.
				if (deadEnd)
				{
					if (RndValue() < 0.5f)
					{
						x1 -= Mathf.Abs((x1 - x0) / 2);
					}
					else
					{
						x0 += Mathf.Abs((x1 - x0) / 2);
					}
				}
				// The vertical test turned: rejected if out of bounds or within minDistance of a
				// horizontal street whose x range overlaps it.
				if (x0 < -hSize / 2 || x1 > hSize / 2 || this.streets.Any(s => new Rect(s.x0, s.y0 - minDistance / 2, s.x1 - s.x0, minDistance).Overlaps(new Rect(x0 - 0.1f, y - minDistance / 2, (x1 - x0) + 0.2f, minDistance))))
				{
					y += minDistance * 0.5f;
					continue;
				}
				
				var newStreet = new Street(this.rnd.Next(), x0, x1, y, y, size);
				streets.Add(newStreet);
			}
			
			y += RndRange(minDistance, maxDistance);
		}
	}

	/// <summary>
	/// Removes only the last root built by Render; the generated data stay for a later Render.
	/// </summary>
	public void Destroy()
	{
		if (attachedGo != null)
		{
			UnityEngine.Object.Destroy(attachedGo);
		}
	}
	
	/// <summary>
	/// Lots with area between 1000 and parkSquareStartsFrom, or more than twice as long one way,
	/// are cut across the longer side at 25% to 75%. Pieces are appended and checked later in the
	/// same loop, so every lot left has passed; e.g. 60×20 (area 1200) cut at 60% gives 36×20 and
	/// 24×20, both kept.
	/// </summary>
	void SplitRectangles()
	{
		for (int i = 0; i < buildings.Count; i++)
		{
			Rect rect = buildings[i];
			float area = rect.width * rect.height;
			if ((area > 1000f && area < parkSquareStartsFrom) || rect.width / rect.height > 2 || rect.height / rect.width > 2)
			{
				// Stepping back makes the element shifted into slot i the next one checked.
				buildings.RemoveAt(i--);

				if (rect.width > rect.height)
				{
					Rect rect2 = new Rect(rect.x, rect.y, rect.width * (0.5f + (RndValue() * 0.5f - 0.25f)), rect.height);
					Rect rect3 = new Rect(rect.x + rect2.width, rect.y, rect.width - rect2.width, rect.height);
					buildings.Add(rect2);
					buildings.Add(rect3);
				}
				else
				{
					Rect rect2 = new Rect(rect.x, rect.y, rect.width, rect.height * (0.5f + (RndValue() * 0.5f - 0.25f)));
					Rect rect3 = new Rect(rect.x, rect.y + rect2.height, rect.width, rect.height - rect2.height);
					buildings.Add(rect2);
					buildings.Add(rect3);
				}
			}
		}
	}

	void Calculate()
	{
		// The first lot nearly covers the city: its min corner is inset 0.1 and its size shrunk
		// 0.05.
		List<Rect> buildings = new List<Rect>(new Rect[]{ new Rect(-hSize / 2 + 0.1f, -vSize / 2 + 0.1f, hSize - 0.05f, vSize - 0.05f) });

		// Larger roads cut first, so highways divide the city before smaller roads split those
		// lots.
		foreach (var street in this.streets.OrderByDescending(s => s.size))
		{
			// Every pair is met in both orders, so both streets record the junction; one at an
			// endpoint merges with the endpoint crossroad from the constructor.
			foreach (var anotherStreet in this.streets)
			{
				Vector2 intersectPoint = Vector2.zero;
				bool intersect = street.DoesIntersect(anotherStreet, out intersectPoint);
				if (intersect)
				{
					street.AddCrossroad(intersectPoint, anotherStreet);
				}
			}
			
			// Pieces appended here come round again for the same street; the cut then lies on
			// their edge, a half has zero size and Split returns none.
			for (int i = 0; i < buildings.Count; i++)
			{
				Rect rect = buildings[i];
				Rect[] rects = PolygonHelper.Split(rect, street);
				if (rects.Length > 0)
				{
					buildings.RemoveAt(i--);
					buildings.AddRange(rects);
				}
			}
		}
		
		this.buildings = buildings;
		
		SplitRectangles();
	}

	/// <summary>
	/// Linear scan over every crossroad; the first closest wins ties, and null comes back when
	/// there are no streets.
	/// </summary>
	public Crossroad GetNearestCrossRoad(Vector2 point)
	{
		Crossroad result = null;
		float minDistance = float.MaxValue;
		foreach (var s in this.streets)
		{
			foreach (var r in s.Crossroads)
			{
				float distance = Vector2.Distance(point, r.position);
				if (distance < minDistance)
				{
					minDistance = distance;
					result = r;
				}
			}
		}
		return result;
	}
	
	public GameObject Render(int bonuses = 0)
	{
		// Tears down the previous root so repeated calls, such as from StreetInfo, do not stack
		// worlds.
		Destroy();

		GameObject world = new GameObject("World");
		world.transform.position = Vector3.zero;
		world.transform.localScale = Vector3.one;		
		attachedGo = world;

		GameObject background = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/background") as GameObject);
		background.isStatic = true;
		background.transform.SetParent(world.transform);
		background.transform.localPosition = Vector3.zero;
		background.transform.localScale = new Vector3(hSize * 2, 1, vSize * 2) / 10;
		background.GetComponent<MeshRenderer>().receiveShadows = false;


		foreach (var street in this.streets)
		{
			GameObject streetInstance = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/street") as GameObject);
			streetInstance.isStatic = true;
			streetInstance.transform.SetParent(world.transform);
			streetInstance.name = "street." + street.id;
			streetInstance.transform.localPosition = new Vector3(0f, 0.01f, 0f);

			// Length runs along local x; vertical roads turn 90 degrees about y to lie along the
			// plane's y axis (world z).
			if (street.Horizontal)
			{
				streetInstance.transform.localScale = new Vector3(street.Length, 1f, street.Width);
			}
			else
			{
				streetInstance.transform.localScale = new Vector3(street.Length, 1f, street.Width);
				streetInstance.transform.localEulerAngles = new Vector3(0, 90, 0);
			}
			
			streetInstance.SendMessage("UpdateOffset");
			
			streetInstance.transform.localPosition = street.Center; 
			

			// Lanes, the only size below Street, lose their first child and StreetScript.
			if (street.size < Street.StreetSize.Street)
			{
				GameObject.Destroy(streetInstance.transform.GetChild(0).gameObject);
				GameObject.Destroy(streetInstance.GetComponent<StreetScript>());
			}

			var streetInfo = streetInstance.AddComponent<StreetInfo>();
			streetInfo.p1 = new Vector2(street.x0, street.y0);
			streetInfo.p2 = new Vector2(street.x1, street.y1);
			streetInfo.street = street;
			streetInfo.world = this;

			// Exit signs sit past both ends of each highway, pushed out by Width*10, which is 2
			// units.
			if (street.size == Street.StreetSize.Highway)
			{
				GameObject sign = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/exit") as GameObject);
				sign.tag = "endsign";
				sign.transform.SetParent(world.transform);

				if (street.Horizontal)
				{
					sign.transform.localPosition = new Vector3(street.x0 - street.Width * 10, 0.2f, street.y0);
				}
				else
				{
					sign.transform.localPosition = new Vector3(street.x0, 0.2f, street.y0 - street.Width * 10);
				}
				
				GameObject sign2 = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/exit") as GameObject);
				sign2.transform.SetParent(world.transform);
				sign2.tag = "endsign";
				if (street.Horizontal)
				{
					sign2.transform.localPosition = new Vector3(street.x1 + street.Width * 10, 0.2f, street.y1);
				}
				else
				{
					sign2.transform.localPosition = new Vector3(street.x1, 0.2f, street.y1 + street.Width * 10);
				}

			}
		}
		
		// Highway width 0.2 times 30 gives 6 units taken off each lot side.
		float buildingsPadding = Street.GetBuildingsPadding();
		
		foreach (var r in this.buildings)
		{
			float area = r.width * r.height;
			float ratio = r.width / r.height;
			// A lot over 1.5 times as wide as deep, or under 0.75, uses the long prefab variant.
			bool rotate = ratio > 1.5f || ratio < 0.75f;

			if (!r.IsVisible())
			{
				continue;
			}

			if (area >= parkSquareStartsFrom)
			{
				GameObject parkInstance = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/park") as GameObject);
				parkInstance.isStatic = true;
				parkInstance.name = string.Format("park.{0}", r.GetId());
				parkInstance.transform.SetParent(world.transform);
				parkInstance.transform.localPosition = new Vector3(r.center.x, 0.1f, r.center.y);
				// Highway width times 40 takes 8 units off each side before the /10 scale; texture
				// repeats in x follow the park's x/z ratio.
				parkInstance.transform.localScale = new Vector3((r.width - Street.GetWidth(Street.StreetSize.Highway) * 40) / 10, 1, (r.height - Street.GetWidth(Street.StreetSize.Highway) * 40) / 10);
				float value = parkInstance.transform.localScale.x / parkInstance.transform.localScale.z;
				parkInstance.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1f * value, 1f);
				continue;
			}

			// Smaller lots get taller buildings: 4000 over the area, jittered 0.8 to 1.2, capped
			// at 75. A 20×20 lot gives 8 to 12 (mid above 10, else short); a 10×10 lot gives 32 to
			// 48, tall above 35.
			float height = Mathf.Clamp(4000 / (r.width * r.height) * RndRange(0.8f, 1.2f), 0, 75);
			GameObject randomBuilding = null;

			if (height > 35)
			{
				randomBuilding = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/tall_" + rnd.Next(1, 4) + (rotate ? "_long" : string.Empty)) as GameObject);
			}
			else if (height > 10)
			{
				randomBuilding = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/mid_" + rnd.Next(1, 4) + (rotate ? "_long" : string.Empty)) as GameObject);
			}
			else
			{
				randomBuilding = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/short_" + rnd.Next(1, 5) + (rotate ? "_long" : string.Empty)) as GameObject);
			}

			randomBuilding.transform.localScale = new Vector3(r.width - buildingsPadding, height, r.height - buildingsPadding);

			if (rotate && ratio < 0.75f)
			{
				randomBuilding.transform.localEulerAngles = new Vector3(0, 90, 0);
				randomBuilding.transform.localScale = new Vector3(r.height - buildingsPadding, height, r.width - buildingsPadding);
			}

			randomBuilding.isStatic = true;
			randomBuilding.transform.SetParent(world.transform);
			randomBuilding.transform.localPosition = new Vector3(r.center.x, height / 2, r.center.y);
			randomBuilding.name = string.Format("building.{0}", r.GetId());
		}
		
		if (Assistant.Instance != null && Assistant.Instance.CurrentState != Assistant.AssistantStateEnum.FirstLaunch)
		{
			for (int i = 0; i < bonuses; i++)
			{
				// Each bonus sits on a random crossroad of a random street, so two can share a
				// spot; the first two are fuel, the rest money.
				int streetId = rnd.Next(0, streets.Count);
				var street = streets[streetId];
				var crossroads = street.Crossroads;
				int crossroadId = rnd.Next(0, crossroads.Count);
				var crossroad = crossroads[crossroadId];

				GameObject bonus = null;

				if (i < 2)
				{
					bonus = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/fuel_bonus") as GameObject);
				}
				else
				{
					bonus = GameObject.Instantiate(Resources.Load("Game/World/City/Prefabs/money_bonus") as GameObject);
				}

				bonus.transform.SetParent(world.transform);
				bonus.transform.localPosition = new Vector3(crossroad.position.x, 0.2f, crossroad.position.y);
			}
		}
	
		return world;
	}
}
