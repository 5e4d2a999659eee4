/*
 * Recolors its GameObject's UI, sprite, material or particle component from the palette held by
 * GameControl each time it is enabled. Awake caches whichever components are present. OnEnable
 * picks the palette color named by useColor while keeping the current alpha. A GradientUI, when
 * present, receives the background and gradient colors, and no other component is tinted.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
    public enum ColorType
    {
        Background,
        Dot,
        Bad,
        Line,
        Background2
    }

    public ColorType useColor;
    private Image image;
    private Text text;
    private SpriteRenderer sprite;
    private Material material;
    private GradientUI gradientUI;
    private ParticleSystem particle;
    public float alpha = 1;

    private GameControl gameControl;


    private void Awake()
    {
        gameControl = FindObjectOfType<GameControl>();
        image = gameObject.GetComponent<Image>();
        text = gameObject.GetComponent<Text>();
        sprite = gameObject.GetComponent<SpriteRenderer>();
        gradientUI = gameObject.GetComponent<GradientUI>();
        particle = gameObject.GetComponent<ParticleSystem>();

        var meshRend = gameObject.GetComponent<MeshRenderer>();
        if (meshRend)
            material = meshRend.sharedMaterial;
    }

    private void OnEnable()
    {
        // preserve alpha
        var alpha = 1f;
        // Alpha comes from the Text when both Image and Text exist, else from the Image, else 1.
        if (image)
            alpha = image.color.a;
        if (text)
            alpha = text.color.a;

        // set color
        var color = gameControl.badColor;

        // Bad is the fallback when useColor matches none of these checks.
        if (useColor == ColorType.Dot)
            color = gameControl.dotColor;
        if (useColor == ColorType.Background)
            color = gameControl.backColor;
        if (useColor == ColorType.Line)
            color = gameControl.lineColor;
        if (useColor == ColorType.Background2)
            color = gameControl.gradientColor;

        color = new Color(color.r, color.g, color.b, alpha);

        if (gradientUI)
            UpdateGradient();
        else
        {
            if (image) image.color = color;
            if (text) text.color = color;
            if (sprite) sprite.color = color;
            // This is the shared material, so every renderer using it changes too.
            if (material) material.color = color;
            if (particle) particle.startColor = color;
        }
    }

    private void UpdateGradient()
    {
        gradientUI.backgroundColor = gameControl.backColor;
        gradientUI.gradientColor = gameControl.gradientColor;
        // Toggling enabled makes the component's OnDisable and OnEnable callbacks run again after
        // the colors change.
        gradientUI.enabled = false;
        gradientUI.enabled = true;
    }

    private void UpdateUI()
    {
        OnEnable();
    }
}
