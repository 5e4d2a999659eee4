/*
 * A falling dot that is good, bad or a star, chosen on each Reset from gameControl.mode, the score
 * and a typeRandom value. Once Init places it, Update moves it down. On crossing y -3.5 it
 * recycles bad dots, disables an unconnected star outside bonus mode, or ends the game for an
 * unconnected dot that never grew. The first connection grows it and swaps a good dot's sprite.
 * LineHit and TouchHit end the game when a bad dot is hit during play.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dot : MonoBehaviour
{
    public GameObject visibleObject;
    public GameObject badObject;
    public GameObject starObject;
    public SpriteRenderer collectSprite;
    private SphereCollider visibleCollider;
    private SphereCollider starCollider;
    private Vector3 velocity;
    private GameControl gameControl;
    private Vector3 startPos;
    /// <summary>
    /// Update does nothing in wait; move is set by Reset, and offscreen marks that the bottom edge
    /// was already handled.
    /// </summary>
    [HideInInspector] public string state = "wait";
    private float speed = 1;
    /// <summary>
    /// Reset sets velocity to (0, maxSpeed, 0) and Update subtracts it, so dots fall at 3 units per
    /// second times gameControl.speed.
    /// </summary>
    private float maxSpeed = 3;

    [HideInInspector] public bool blink;
    private int blinkCounter;

    private Line line;
    [HideInInspector] public string type = "good";
    /// <summary>
    /// Doubles as the collected flag: 1 means not grown, and Grow sets 1.9 only once per Reset.
    /// </summary>
    private float targetSize = 1;

    public List<Dot> connections;

    /// <summary>
    /// Whichever of the visible, bad or star children Reset activated; blinking and scaling act on
    /// it.
    /// </summary>
    private GameObject blinkObject;
    private SphereCollider blinkCollider;
    private SpriteRenderer blinkSprite;
    private Sprite dotSprite;

    private ParticleSystem particle;


    private void Awake()
    {
        gameControl = FindObjectOfType<GameControl>();
        startPos = transform.position;
        visibleCollider = visibleObject.GetComponent<SphereCollider>();
        starCollider = starObject.GetComponent<SphereCollider>();
        blinkSprite = visibleObject.GetComponent<SpriteRenderer>();
        particle = gameObject.GetComponentInChildren<ParticleSystem>();

        // Keeps the plain sprite so Reset can restore it after Grow swaps good dots to the collect
        // sprite.
        dotSprite = blinkSprite.sprite;
    }

    private void Update()
    {
        if (state == "wait")
            return;

        blinkCounter++;
        // The counter counts frames, so at 60 frames per second the object flips every third of a
        // second.
        if (blink && blinkCounter % 20 == 0)
            blinkObject.SetActive(!blinkObject.activeSelf);

        transform.position -= velocity * Time.deltaTime * gameControl.speed;
        // Requiring move makes this block run once, since state then becomes offscreen.
        if (transform.position.y <= -3.5f && state == "move")
        {
            state = "offscreen";

            if (type == "bad")
                gameControl.RecycleDot(this);
            // good dots and star
            else if (connections.Count == 0)
            {
                // star just destroyed if not connected
                if (type == "star" && gameControl.mode != "bonus")
                {
                    Disable();
                }
                // good dots      
                else if (targetSize == 1)
                {
                    // An unconnected dot still at size 1, a good dot or a star in bonus mode, ends
                    // the game as a miss.
                    blink = true;
                    blinkCounter = 0;
                    eTracker.IncrInt("death_miss");
                    gameControl.deathType = "miss";
                    ShowParticle(true);
                    gameControl.GameOver();
                }
            }
        }

        if (blinkObject)
        {
            // Eases toward targetSize by 10 * deltaTime of the gap each frame: from 1 toward 1.9
            // with deltaTime 0.016 gives 1 + 0.9 * 0.16 = 1.144.
            var newSize = blinkObject.transform.localScale.x +
                          (targetSize - blinkObject.transform.localScale.x) * Time.deltaTime * 10;
            blinkObject.transform.localScale = new Vector3(newSize, newSize, newSize);
        }

        if (targetSize != 1)
            UpdateCollectSprite();
    }

    private void Move()
    {
        state = "move";
    }

    private void ShowParticle(bool good)
    {
        if (particle == null)
            return;

        if (good)
        {
            particle.transform.localScale = Vector3.one*2;
            particle.startColor = gameControl.dotColor;
            particle.Emit(100);
        }
        else
        {
            particle.transform.localScale = Vector3.one*2;
            particle.startColor = gameControl.badColor;
            particle.Emit(100);
        }
    }

    /// <summary>
    /// Only a bad dot ends the game; the playing check stops further hits after game over from
    /// firing again.
    /// </summary>
    public void LineHit()
    {
        if (gameControl.state != "playing")
            return;
        if (type == "bad")
        {
            eTracker.IncrInt("death_line");
            blink = true;
            blinkCounter = 0;
            gameControl.deathType = "line_hit";
            gameControl.GameOver();
            ShowParticle(false);
        }
    }

    /// <summary>
    /// Only a bad dot ends the game here, again only while playing.
    /// </summary>
    public void TouchHit()
    {
        if (gameControl.state != "playing")
            return;
        eTracker.IncrInt("death_touch");
        if (type == "bad")
        {
            blink = true;
            blinkCounter = 0;
            gameControl.deathType = "touch_hit";
            gameControl.GameOver();
            ShowParticle(false);
        }
    }

    /// <summary>
    /// The scale is divided by 3 to compare with targetSize, eased at 5 * deltaTime, then
    /// multiplied back: from scale 1 with deltaTime 0.02, 1/3 + (1.9 - 1/3) * 0.1 ≈ 0.49, giving
    /// 1.47. Alpha also drops 0.01 each frame.
    /// </summary>
    private void UpdateCollectSprite()
    {
        var spriteRatio = 3f;
        var spriteScale = collectSprite.transform.localScale.x / spriteRatio +
                          (targetSize - collectSprite.transform.localScale.x / spriteRatio) * Time.deltaTime * 5;
        spriteScale *= spriteRatio;
        collectSprite.transform.localScale = new Vector3(spriteScale, spriteScale, spriteScale);
        collectSprite.color -= new Color(0, 0, 0, 1 / 100f);
    }

    /// <summary>
    /// Disables the hit collider so a collected dot is not hit again, shows the collect sprite at
    /// the collect color minus 0.6 alpha, and gives good dots gameControl.dotCollect when it is
    /// set.
    /// </summary>
    public void Grow()
    {
        if (targetSize != 1)
            return;
        targetSize = 1.9f;
        blinkCollider.enabled = false;
        if (collectSprite)
        {
            collectSprite.enabled = true;
            collectSprite.color = gameControl.collectColor;
            collectSprite.color -= new Color(0, 0, 0, 0.6f);
            collectSprite.transform.localScale = Vector3.one;
        }
        if (type == "good")
        {
            Sprite sprite = dotSprite;
            if (gameControl.dotCollect != null) sprite = gameControl.dotCollect;
            foreach (var sr in blinkObject.GetComponentsInChildren<SpriteRenderer>())
                sr.sprite = sprite;
        }
    }


    /// <summary>
    /// Only the first connection triggers Grow; later ones just add to the list.
    /// </summary>
    public void AddConnection(Dot whichDot)
    {
        connections.Add(whichDot);
        if (connections.Count == 1)
            Grow();
    }

    /// <summary>
    /// Removes only the first matching entry, so a dot added twice needs two calls.
    /// </summary>
    public void RemoveConnection(Dot whichDot)
    {
        for (var i = 0; i < connections.Count; i++)
            if (connections[i] == whichDot)
            {
                connections.RemoveAt(i);
                break;
            }
    }

    /// <summary>
    /// True when at least one connected dot has passed the bottom edge.
    /// </summary>
    public bool ConnectionsOffscreen()
    {
        var anyOffscreen = false;
        foreach (var dot in connections)
            if (dot.state == "offscreen")
                anyOffscreen = true;
        return anyOffscreen;
    }

    public void Init(Vector3 newStartPos, float typeRandom)
    {
        gameObject.SetActive(true);
        startPos = newStartPos;
        Reset(typeRandom);
    }

    public void SetLine(Line whichLine)
    {
        line = whichLine;
    }

    /// <summary>
    /// Also disables the attached line, then the GameObject, so the dot stays idle until Init.
    /// </summary>
    public void Disable()
    {
        state = "wait";
        if (line != null)
            line.Disable();
        if (collectSprite)
        {
            collectSprite.transform.localScale = Vector3.one;
            collectSprite.enabled = false;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reapplies collected visuals for a grown dot; a dot at size 1 is left alone.
    /// </summary>
    private void UpdateUI()
    {
        if (targetSize == 1)
            return;

        if (collectSprite)
            collectSprite.enabled = true;

        if (type == "good")
        {
            Sprite sprite = dotSprite;
            if (gameControl.dotCollect != null) sprite = gameControl.dotCollect;
            foreach (var sr in blinkObject.GetComponentsInChildren<SpriteRenderer>())
                sr.sprite = sprite;
        }
    }

    public void Reset(float typeRandom)
    {
        // Walks backward and tells each partner to drop this dot before the list is replaced, so
        // no other dot keeps a stale link.
        for (var i = connections.Count - 1; i >= 0; i--)
            connections[i].RemoveConnection(this);

        blink = false;
        line = null;
        connections = new List<Dot>();

        transform.position = startPos;
        velocity = new Vector3(0, maxSpeed, 0);
        state = "move";


        // Alternates types: after a star comes a bad dot once the score is above 1, otherwise a
        // star, tracked through gameControl.lastDotType.
        if (gameControl.mode == "bonusORIG")
        {
            if (gameControl.lastDotType == "star" && gameControl.score > 1)
            {
                type = "bad";
                blinkObject = badObject;
                visibleObject.SetActive(false);
                badObject.SetActive(true);
                starObject.SetActive(false);
            }
            else
            {
                type = "star";
                blinkObject = starObject;
                visibleObject.SetActive(false);
                badObject.SetActive(false);
                starObject.SetActive(true);

                blinkCollider = starCollider;
                blinkCollider.enabled = true;
            }

            gameControl.lastDotType = type;
        }
        else if (gameControl.mode == "bonus")
        {
            // typeRandom at or below 33 gives a bad dot and anything higher a star, so no good
            // dots appear in bonus mode.
            if (typeRandom <= 33)
            {
                type = "bad";
                blinkObject = badObject;
                visibleObject.SetActive(false);
                badObject.SetActive(true);
                starObject.SetActive(false);
            }
            else
            {
                type = "star";
                blinkObject = starObject;
                visibleObject.SetActive(false);
                badObject.SetActive(false);
                starObject.SetActive(true);

                blinkCollider = starCollider;
                blinkCollider.enabled = true;
            }
        }
        else
        {
            // Example with score 5: typeRandom 15 gives bad, 21.5 gives star and 50 gives good;
            // with score 1 or less every dot is good.
            if (typeRandom <= 20 && gameControl.score > 1)
            {
                type = "bad";
                blinkObject = badObject;
                visibleObject.SetActive(false);
                badObject.SetActive(true);
                starObject.SetActive(false);
            }
            else if (typeRandom <= 23 && gameControl.score > 1)
            {
                type = "star";
                blinkObject = starObject;
                visibleObject.SetActive(false);
                badObject.SetActive(false);
                starObject.SetActive(true);

                blinkCollider = starCollider;
                blinkCollider.enabled = true;
            }
            else
            {
                type = "good";
                blinkObject = visibleObject;
                visibleObject.SetActive(true);
                badObject.SetActive(false);
                starObject.SetActive(false);

                blinkCollider = visibleCollider;
                blinkCollider.enabled = true;

                foreach (var sr in blinkObject.GetComponentsInChildren<SpriteRenderer>())
                    sr.sprite = dotSprite;
            }
        }

        // Clears the grown state so Grow and the miss check work again for the reused dot.
        targetSize = 1;
        blinkObject.transform.localScale = Vector3.one;
        if (collectSprite)
        {
            collectSprite.transform.localScale = Vector3.one;
            collectSprite.enabled = false;
        }
    }
}
