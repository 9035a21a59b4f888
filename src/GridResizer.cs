/*
 * Each frame sizes the cells as the largest square that fits the given rows and columns, then
 * widens the spacing on the axis that has room left over.
 */
using UnityEngine;
using UnityEngine.UI;
public class GridResizer : MonoBehaviour {

    public Canvas canvas;
    public int rows;
    public int columns;

    GridLayoutGroup grid;
    RectTransform rectTransform;
    Vector2 minSpacing;

	// Use this for initialization
	void Awake () {
        grid = GetComponent<GridLayoutGroup>();
        rectTransform = GetComponent<RectTransform>();
        // The inspector spacing is kept as the minimum because Update overwrites grid.spacing.
        minSpacing = grid.spacing;
    }
	
	// Update is called once per frame
	void Update () {
        // Example: 500 by 300 rect, 4 columns, 2 rows, spacing 10: itemW=(500-30)/4=117.5 and
        // itemH=(300-10)/2=145, so cells are 117.5 square and the spacing becomes (10,
        // 300/2-117.5=32.5).
        float gridWidth = minSpacing.x * (columns - 1);
        float gridHeight = minSpacing.y * (rows - 1);
        float itemSizeW = (rectTransform.rect.width - gridWidth) / columns;
        float itemSizeH = (rectTransform.rect.height - gridHeight) / rows;
        float min = Mathf.Min(itemSizeW, itemSizeH);
        grid.cellSize = new Vector2(min, min);

        if (itemSizeW > itemSizeH)
        {
            float space = rectTransform.rect.width / columns - min;
            grid.spacing = new Vector2(space, minSpacing.y);
        }
        else if (itemSizeW < itemSizeH)
        {
            float space = rectTransform.rect.height / rows - min;
            grid.spacing = new Vector2(minSpacing.x, space);
        }
    }
}
