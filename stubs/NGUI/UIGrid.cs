// Stand-in for the NGUI plug-in's UIGrid: lays its children out in cells, row by row.
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;

    void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            int column = maxPerLine > 0 ? i % maxPerLine : i;
            int row = maxPerLine > 0 ? i / maxPerLine : 0;
            child.localPosition = new Vector3(cellWidth * column, -cellHeight * row, child.localPosition.z);
        }
    }
}
