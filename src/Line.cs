using UnityEngine;

public class Line : MonoBehaviour
{
    private Dot dot1;
    private Dot dot2;
    private float width = 1;

    /// <summary>
    /// All dots fall at one speed, so a dot lying across the line now stays across it; each one is
    /// told once, here.
    /// </summary>
    public void Init(float newWidth, Dot newDot1, Dot newDot2)
    {
        width = newWidth;
        dot1 = newDot1;
        dot2 = newDot2;
        gameObject.SetActive(true);
        Update();
        var gap = dot2.transform.position - dot1.transform.position;
        foreach (var hit in Physics.RaycastAll(dot1.transform.position, gap, gap.magnitude))
            hit.collider.GetComponentInParent<Dot>().LineHit();
    }

    /// <summary>
    /// Keeps the line on its two dots: at their midpoint, as long as their distance, turned along them.
    /// </summary>
    private void Update()
    {
        var gap = dot2.transform.position - dot1.transform.position;
        transform.position = (dot1.transform.position + dot2.transform.position) * 0.5f;
        transform.localScale = new Vector3(gap.magnitude, width, 1);
        transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(gap.y, gap.x) * Mathf.Rad2Deg);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
