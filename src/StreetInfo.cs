/*
 * Editor context-menu hooks grow roads one size smaller off the attached street, spaced 20 to 40
 * apart, then rebuild the world's objects.
 */
using UnityEngine;

public class StreetInfo : MonoBehaviour
{
	public Vector2 p1;
	public Vector2 p2;
	public Street street;
	public World world;

	[ContextMenu("Generate H")]
	void GenerateH()
	{
		this.world.GenerateHorizontalRoad(this.street, this.street.size - 1, 20, 40, 0, 200, 0);
		this.world.Render();
	}
	
	[ContextMenu("Generate V")]
	void GenerateV()
	{
		this.world.GenerateVerticalRoad(this.street, this.street.size - 1, 20, 40, 0, 200, 0);
		this.world.Render();
	}
}
