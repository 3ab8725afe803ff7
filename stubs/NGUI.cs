// Stand-in for the NGUI widgets that src/ uses: MonoBehaviours with only the members it calls.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}

public class UISprite : MonoBehaviour
{
    public int width, height;
}

public class UIScrollBar : MonoBehaviour
{
    public float value;
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement;
    public int maxPerLine;
    public float cellWidth = 200, cellHeight = 200;

    /// <summary>Lays the children out in order: rows of maxPerLine cells for Horizontal, columns for Vertical.</summary>
    public void Reposition()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            int line = maxPerLine > 0 ? i / maxPerLine : 0, cell = maxPerLine > 0 ? i % maxPerLine : i;
            transform.GetChild(i).localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cell * cellWidth, -line * cellHeight, 0)
                : new Vector3(line * cellWidth, -cell * cellHeight, 0);
        }
    }
}
