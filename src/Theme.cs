using UnityEngine;

/// <summary>
/// One colour theme; its object's name is the theme's name, and it sits under GameControl's object.
/// </summary>
public class Theme : MonoBehaviour
{
    public Color
        backColor = Color.black,
        dotColor = Color.white,
        gradientColor = Color.black,
        badColor = Color.red,
        lineColor = Color.white,
        collectColor = Color.white;
    public Sprite dotCollect;
    public AudioClip music;
}
