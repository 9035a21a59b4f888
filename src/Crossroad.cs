/*
 * A crossing of two streets at a 2D map point; equality and hashing use only the position, so the
 * street references are ignored.
 */
using UnityEngine;

public class Crossroad {

	public Street street1;
	public Street street2;

	public Vector2 position;

	public Crossroad(Street s1, Street s2, Vector2 position) {
		street1 = s1;
		street2 = s2;
		this.position = position;
	}

		
	public override int GetHashCode() {
		return position.GetHashCode();
	}

	public override bool Equals(object obj) {
        if (obj is Crossroad) {
            return Vector2.Distance(position, (obj as Crossroad).position) < Mathf.Epsilon;
        }
        return false;
	}
}
