/*
 * Scrolls the street texture on the first child's material while this object is visible, at the
 * shared static speed scaled by this object's z scale.
 */
using UnityEngine;

public class StreetScript : MonoBehaviour {

    Material mat;
    public bool isVisible;
    public static float speed = 0.6f;

    void Awake()
    {
        mat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
    }

    public void UpdateOffset()
    {
        // Repeats the texture vertically 0.35 times per unit of x scale; an x scale of 20 gives 7
        // repeats.
        mat.mainTextureScale = new Vector2(1, (transform.localScale.x * 0.35f));
    }

    void OnBecameVisible()
    {
        isVisible = true;
    }
    void OnBecameInvisible()
    {
        isVisible = false;
    }

    void Update () {
        if (isVisible)
        {
            mat.mainTextureOffset += new Vector2(0, speed) * Time.deltaTime * transform.localScale.z;
        }
    }
}
