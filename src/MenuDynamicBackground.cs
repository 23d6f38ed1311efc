/*
 * Scrolls an endless grid of faint tiles across a menu background. Start builds gridRows ×
 * gridCols images as children of this object, centred on it, and records the grid's full size in
 * _totalSize. Update then moves every tile by the same step each frame. A tile that passes half
 * that size on either axis jumps to the opposite edge, so the pattern repeats with no gaps.
 * Changing grid settings at runtime has no effect until GenerateGrid runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuDynamicBackground : MonoBehaviour
{
    public Vector2 direction = new Vector2(1f, 1f);
    public float speed = 50f;
    
    public int gridRows = 8;
    public int gridCols = 12;
    public Vector2 spacing = new Vector2(200f, 200f);
    public Vector2 itemSize = new Vector2(64f, 64f);
    public Color itemColor = new Color(1f, 1f, 1f, 0.05f);
    
    [Header("Settings")]
    public Sprite[] itemSprites;

    private List<RectTransform> _items = new List<RectTransform>();
    private Vector2 _totalSize;

    void Start()
    {
        Debug.LogWarning("I am starting the grid");
        GenerateGrid();
        Debug.LogWarning("Grid started!");
    }

    private void OnEnable()
    {
        Debug.LogWarning("I have been activated!");
    }

    private void GenerateGrid()
    {
        // Clear old items
        foreach(var item in _items)
        {
            if (item != null)
                Destroy(item.gameObject);
        }
        _items.Clear();

        // The grid size is also the wrap period. For example, 12 columns at 200 spacing give a
        // width of 2400, so columns start at -1200 and end at +1000.
        _totalSize = new Vector2(gridCols * spacing.x, gridRows * spacing.y);
        Vector2 startPos = -_totalSize / 2f;

        for (int r = 0; r < gridRows; r++)
        {
            for (int c = 0; c < gridCols; c++)
            {
                GameObject obj = new GameObject("BG_Item", typeof(RectTransform), typeof(Image));
                obj.transform.SetParent(transform, false);

                RectTransform rect = obj.GetComponent<RectTransform>();
                rect.sizeDelta = itemSize;
                rect.anchoredPosition = startPos + new Vector2(c * spacing.x, r * spacing.y);

                Image img = obj.GetComponent<Image>();
                if (itemSprites != null && itemSprites.Length > 0)
                {
                    // Each tile picks a random sprite. With no sprites assigned, it keeps none and
                    // only itemColor is applied.
                    img.sprite = itemSprites[Random.Range(0, itemSprites.Length)];
                }
                
                img.color = itemColor;
                // Keeps the tiles out of UI raycasts, so the background never swallows clicks
                // meant for the menu on top.
                img.raycastTarget = false; // Important!

                _items.Add(rect);
            }
        }
    }

    void Update()
    {
        // Normalizing makes speed mean units per second in any direction; a zero direction
        // normalizes to zero and stops the motion. Unscaled time keeps the tiles moving while
        // timeScale is 0.
        Vector2 move = direction.normalized * speed * Time.unscaledDeltaTime; // Unscaled for menu background consistency

        foreach (var item in _items)
        {
            item.anchoredPosition += move;

            Vector2 pos = item.anchoredPosition;
            
            // Wrap X
            float halfW = _totalSize.x / 2f;
            // Example: with a width of 2400, halfW is 1200. A tile reaching 1210 moves to -1190,
            // which keeps its 200 spacing to the tile that was at the far edge.
            if (pos.x > halfW) pos.x -= _totalSize.x;
            else if (pos.x < -halfW) pos.x += _totalSize.x;

            // Wrap Y
            float halfH = _totalSize.y / 2f;
            if (pos.y > halfH) pos.y -= _totalSize.y;
            else if (pos.y < -halfH) pos.y += _totalSize.y;

            item.anchoredPosition = pos;
        }
    }
}
