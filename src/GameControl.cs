/*
 * Runs the touch-driven dot-joining round and the player state around it: themes, stars, store
 * purchases, rewarded videos and score reports. Start fills pools of dots and lines and four
 * columns, loads saved settings from PlayerPrefs and subscribes to quest, ad and store events,
 * which OnDisable removes again. StartGame resets the pools and speed and sets state to "playing".
 * While playing, LateUpdate eases the speed and raycasts every touch, and CheckContactPoint
 * appends each touched dot to lineDots, linked to the one before it. GameOver records the round,
 * and two seconds later ShowMainMenu picks the next menu through BroadcastMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class GameControl : MonoBehaviour
{
    public GameObject bottomMatte;
    /// <summary>
    /// Hidden while a round runs and shown again by ShowMainMenu, both through ShowWatermark.
    /// </summary>
    public GameObject[] watermark;
    public Text starsRoundUI;
    public Text scoreUI;
    public GameObject bestScoreGO;
    /// <summary>
    /// Taken from bestScoreGO in Start, so it stays null when bestScoreGO is not assigned.
    /// </summary>
    Text bestScoreUI;
    public AudioClip rewardSound;
    public AudioSource music;
    public AudioSource sfx;
    /// <summary>
    /// Set to zero by StartGame and raised by one for each dot joined, through AddScore.
    /// </summary>
    [HideInInspector]
    public int score;
    public Transform dotPrefab;
    public Transform linePrefab;
    /// <summary>
    /// Twenty dots made in Start; an inactive dot counts as free, so AddDot adds nothing when all
    /// twenty are active.
    /// </summary>
    List<Dot> dotPool;
    /// <summary>
    /// Twenty lines made in Start, handed out by AddLine on the same inactive-means-free rule.
    /// </summary>
    List<Line> linePool;
    int dotsAtTop;
    Ray ray;
    RaycastHit hit;
    /// <summary>
    /// The chain the player has joined, in order; its last entry is where the next line starts, and
    /// LateUpdate drops entries from the front once they have scrolled away.
    /// </summary>
    List<Dot> lineDots;
    /// <summary>
    /// Dots spawned while the tutorial runs, in spawn order; tutorialId indexes the one the hand
    /// hint points at.
    /// </summary>
    List<Dot> tutorialDots;
    int tutorialId;
    List<ParticleSystem> particlePool;
    public Transform particlePrefab;
    bool showMousePos;
    /// <summary>
    /// Compared against "classic", "speedrun" and "bonus"; StartGame overwrites it with "bonus" or
    /// "classic" depending on the saved bonus meter.
    /// </summary>
    public string mode = "classic";
    public string version = "1.0 b2";
    [HideInInspector]
    public string state = "menu";
    int maxDots = 4;
    /// <summary>
    /// Only y and z are used: new dots spawn at this height, with x taken from the column.
    /// </summary>
    Vector3 startPos = new Vector3(0, 7, 0);
    [HideInInspector]
    public float speed = 1;
    float targetSpeed = 1;
    [HideInInspector]
    public bool buttonReady = true;
    float scoreMultiplier = .5f;
    /// <summary>
    /// The pitch that LateUpdate eases the music toward.
    /// </summary>
    float targetSoundSpeed = 1;
    /// <summary>
    /// Overwritten from currentTheme by ApplyTheme; these defaults remain only while no theme has
    /// been applied.
    /// </summary>
    public Color
        dotColor = Color.white,
        backColor = Color.black,
        gradientColor = Color.black,
        badColor = Color.red,
        lineColor = Color.white,
        collectColor = Color.white;
    /// <summary>
    /// Four columns placed at x -2.19, -0.73, 0.73 and 2.19, which are 1.46 apart and symmetric
    /// about zero.
    /// </summary>
    List<Column> columns;
    public Sprite dotCollect;
    [HideInInspector]
    public Theme currentTheme;
    [HideInInspector]
    public int stars;
    public Text starsUI;
    [HideInInspector]
    public Theme[] themes;
    AudioListener audioListener;
    public bool cheatsOn = true;
    [HideInInspector]
    public bool soundOn = true;
    [HideInInspector]
    public bool adsOn = true;
    /// <summary>
    /// Set to 25 by StartGame; AddStarScore moves it to 75 past the current score.
    /// </summary>
    [HideInInspector]
    public int showStarScore = 25;
    [HideInInspector]
    public bool starDoubler;
    Dot hotDot;
    /// <summary>
    /// Lower bound for speedrun and bonus modes and the target speed after the tutorial; maxSpeed
    /// is the upper bound in every mode.
    /// </summary>
    float startSpeed = 1.2f;
    float maxSpeed = 2.5f;
    /// <summary>
    /// Set when the saved best score is under 10, or when a classic round ends under 10; while it
    /// is true, speed stays at .5 until three dots are joined.
    /// </summary>
    bool tutorial;
    [HideInInspector]
    public string deathType = "none";
    /// <summary>
    /// Stars gained this round after doubling, shown as "+n" and sent to analytics.
    /// </summary>
    int starsRound;
    /// <summary>
    /// Set by ClaimReward, and put back to rewardBase (25) by RewardReset.
    /// </summary>
    [HideInInspector]
    public int reward = 25;
    int rewardBase = 25;
    /// <summary>
    /// Stays 0 until a theme other than "Default" is set; while it is 0 and stars reach 10,
    /// ShowMainMenu opens the Themes menu.
    /// </summary>
    int hintTheme;
    [HideInInspector]
    public string lastDotType = "dot";
    [HideInInspector]
    public float bonus;
    /// <summary>
    /// Classic scores are divided by this before they are added to bonus; a score of 50 with a
    /// divisor of 100 adds 0.5.
    /// </summary>
    float bonusDivisor = 100f;
    /// <summary>
    /// In Start this holds the saved best score; after GameOver it holds the score of the round
    /// just ended, used by ReportProgress and Share.
    /// </summary>
    int lastScore;

    /// <summary>
    /// Picks the theme whose name exactly equals the quest name; a name with no match does nothing.
    /// SetTheme restarts the music, so stopping it afterwards leaves only the reward sound playing.
    /// If the theme is already current, SetTheme returns without changing anything.
    /// </summary>
    void QuestAccepted(string questName)
    {
        foreach(var theme in themes)
        {
            if(theme.name == questName)
            {
                SetTheme(theme);
                music.Stop();
                sfx.PlayOneShot(rewardSound);
                break;
            }
        }
    }

    /// <summary>
    /// The star count arrives as text; int.Parse throws a FormatException on text that is not a
    /// whole number.
    /// </summary>
    void QuestClaimed(string howManyStars)
    {
        ClaimReward(int.Parse(howManyStars));
    }

    /// <summary>
    /// Stores the star count for the Reward menu, silences the music so the reward sound stands
    /// out, and opens that menu.
    /// </summary>
    public void ClaimReward(int rewardStars)
    {
        reward = rewardStars;
        music.Stop();
        sfx.PlayOneShot(rewardSound);
        gameObject.BroadcastMessage("MenuShow", "Reward", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Removes every handler that Start adds, so a disabled controller stops receiving events; any
    /// new subscription in Start needs a matching removal here.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("DISABLE GAMECONTROL LISTENERS");
        eQuests.onAccepted -= QuestAccepted;
        eQuests.onClaimed -= QuestClaimed;
        eAds.onVideoSuccess -= VideoSuccess;
        eAds.onVideoFailed -= VideoFailed;
        eIAP.onStoreSuccess -= StoreSuccess;
        eIAP.onStoreFailed -= StoreFailed;
        eIAP.onStoreRestore -= StoreRestore;
    }

    /// <summary>
    /// Sets up everything before the first round: pools and columns come first because StartGame
    /// and LateUpdate index them, saved values are loaded next, and speed ends at zero so nothing
    /// moves until StartGame.
    /// </summary>
    void Start()
    {
        cheatsOn = false;
        GameObject versionGO = GameObject.Find("Version");
        if (versionGO)
        {
            Text versionText = versionGO.GetComponent<Text>();
            if (versionText)
            {
                versionText.text = "©2017 ELVONIA.COM v" + version;
            }
        }
        eTracker.Initialize();
        eSocial.Initialize("dots", "1.0");
        eQuests.onAccepted += QuestAccepted;
        eQuests.onClaimed += QuestClaimed;
        Application.targetFrameRate = 60;
        eRating.Initialize("1.0.1", "https://itunes.apple.com/us/app/join-the-dots/idAPP_STORE_ID", "https://play.google.com/store/apps/details?id=com.elvonia.dots");
        eGift.Initialize();
        eBonusTimer.Initialize(new int[] { 5, 15, 30, 60, 120, 180 });
        eAds.Initialize();
        eAds.onVideoSuccess += VideoSuccess;
        eAds.onVideoFailed += VideoFailed;

        string products = "com.elvonia.dots.removeads,com.elvonia.dots.doubler";
        eIAP.Initialize(products.Split(','));
        eIAP.onStoreSuccess += StoreSuccess;
        eIAP.onStoreFailed += StoreFailed;
        eIAP.onStoreRestore += StoreRestore;
       
        eSpecial.Initialize("dots");
        dotPool = new List<Dot>();
        // The pool size is fixed at twenty and never grows; AddDot skips spawning when no free dot
        // remains.
        for (int i = 0; i < 20; i++)
        {
            Transform newDot = Instantiate(dotPrefab, Vector3.zero, Quaternion.identity);
            newDot.parent = transform;
            dotPool.Add(newDot.GetComponent<Dot>());
            newDot.gameObject.SetActive(false);
        }
        linePool = new List<Line>();
        for (int i = 0; i < 20; i++)
        {
            Transform newLine = Instantiate(linePrefab, Vector3.zero, Quaternion.identity);
            newLine.parent = transform;
            linePool.Add(newLine.GetComponent<Line>());
            newLine.gameObject.SetActive(false);
        }

        columns = new List<Column>();
        for (int i = 0; i < 4; i++)
        {
            columns.Add(gameObject.AddComponent<Column>());
        }
        columns[0].Init(-2.19f);
        columns[1].Init(-0.73f);
        columns[2].Init(0.73f);
        columns[3].Init(2.19f);
        
        lineDots = new List<Dot>();

        stars = PlayerPrefs.GetInt("stars", 0);
        // State is still "menu" and zero is not doubled, so this only refreshes starsUI and saves
        // the stars value unchanged.
        AddStars(0);
        if (bestScoreGO)
        {
            bestScoreUI = bestScoreGO.GetComponent<Text>();
        }
        ShowBestScore();
        // The true argument includes inactive children, so themes that are switched off are still
        // found.
        themes = gameObject.GetComponentsInChildren<Theme>(true);
        hintTheme = PlayerPrefs.GetInt("hintTheme", 0);
        // If the saved name matches no theme, no theme is applied and the default colors stay in
        // place.
        string themeName = PlayerPrefs.GetString("currentTheme", "Default");
        foreach (var theme in themes)
        {
            if(theme.name == themeName)
            {
                SetTheme(theme);
                break;
            }
        }
        soundOn = (PlayerPrefs.GetInt("soundOn", 1) == 1) ? true : false;
        if (soundOn == true) {
            AudioListener.volume = 1;
        } else {
            AudioListener.volume = 0;
        }
        adsOn = (PlayerPrefs.GetInt("adsOn", 1) == 1) ? true : false;
        starDoubler = (PlayerPrefs.GetInt("starDoubler", 0) == 1) ? true : false;
        RewardReset();
        // A saved best score under 10 counts as a new player and turns the tutorial on.
        lastScore = PlayerPrefs.GetInt("bestScore", 0);
        if (lastScore < 10)
        {
            tutorial = true;
        }
        // Zero speeds keep dots still on the menu until StartGame sets real values.
        targetSpeed = 0;
        targetSoundSpeed = 1;
        speed = 0;
        if (starsRoundUI)
        {
            starsRoundUI.text = "";
        }
        if (bottomMatte)
        {
            bottomMatte.SetActive(false);
        }

        bonus = PlayerPrefs.GetFloat("bonus", 0);
        bonusDivisor = PlayerPrefs.GetFloat("bonusDivisor", 100);
    }

    /// <summary>
    /// MinMaxCurve is a struct, so the edited copy must be assigned back to the emission module or
    /// the rate does not change.
    /// </summary>
    void ParticleChangeRate(ParticleSystem particleSystem, float newRate)
    {
        var emission = particleSystem.emission;
        var curve = emission.rate;
        curve.constantMax = newRate;
        emission.rate = curve;        
    }

    void UnlockIAP(string productID)
    {

    }

    public void PlaySound(AudioClip sound)
    {
        sfx.PlayOneShot(sound);
    }

    /// <summary>
    /// Restores the normal pitch, grants the product through StoreRestore, then tells listeners to
    /// rebuild their buttons so bought items update.
    /// </summary>
    void StoreSuccess(string productID) {
        music.pitch = 1;
        targetSoundSpeed = 1;
        music.Stop();
        sfx.PlayOneShot(rewardSound);
        StoreRestore(productID);
        gameObject.BroadcastMessage("ChooseButtons", SendMessageOptions.DontRequireReceiver);
    }

    void StoreFailed(string productID) {
        
    }

    /// <summary>
    /// Grants a product by substring match, tested in the order doubler, removeads, stars_, theme_,
    /// and the first match wins. For an id ending "stars_50", splitting on '_' gives "50", so 50
    /// stars are added, or 100 when the doubler is owned. For theme ids, the second segment is
    /// compared with theme names ignoring case, and the unlock is saved under "theme_" plus the
    /// theme name.
    /// </summary>
    void StoreRestore(string productID)
    {
        if(productID.IndexOf("doubler") != -1)  //unlock star doubler
        {
            starDoubler = true;
            PlayerPrefs.SetInt("starDoubler", 1);
            Debug.Log("starDoubler unlocked");
        }
        else if(productID.IndexOf("removeads") != -1)  //remove ads
        {
            adsOn = false;
            PlayerPrefs.SetInt("adsOn", 0);
            Debug.Log("Ads removed");
        }
        else if (productID.IndexOf("stars_") != -1)  //add stars
        {
            // "_"[0] is the char '_'; only the segment right after the first underscore is read.
            var strData = productID.Split("_"[0]);
            int i = int.Parse(strData[1]);
            AddStars(i);
            Debug.Log("Added stars: " + i);
        }
        else if (productID.IndexOf("theme_") != -1)  //unlock a theme
        {
            var strData = productID.Split("_"[0]);
            string newTheme = strData[1];
            foreach (var theme in themes)
            {
                if (theme.name.ToLower() == newTheme.ToLower())
                {
                    SetTheme(theme);
                    PlayerPrefs.SetInt("theme_" + theme.name, 1);
                    break;
                }
            }
            Debug.Log("Unlocked theme: " + newTheme);
        }
    }

    /// <summary>
    /// Collects the special offer and grants its product id through the same path as store
    /// restores, then opens the Special menu.
    /// </summary>
    public void ShowSpecial()
    {
        Debug.Log("Show the special");
        music.pitch = 1;
        targetSoundSpeed = 1;
        music.Stop();
        sfx.PlayOneShot(rewardSound);
        eSpecial.Collect();
        StoreRestore(eSpecial.specialID);
        gameObject.BroadcastMessage("MenuShow", "Special", SendMessageOptions.DontRequireReceiver);
    }

    public void RewardReset()
    {
        reward = rewardBase;
    }

    /// <summary>
    /// Unlike ClaimReward, this resets reward to the base 25 before opening the Reward menu.
    /// </summary>
    void VideoSuccess()
    {
        music.pitch = 1;
        targetSoundSpeed = 1;
        music.Stop();
        sfx.PlayOneShot(rewardSound);
        RewardReset();
        gameObject.BroadcastMessage("MenuShow", "Reward", SendMessageOptions.DontRequireReceiver);
    }

    void VideoFailed()
    {
        
    }

    /// <summary>
    /// Sets the global listener volume, so every audio source is muted or restored together, and
    /// saves the choice as 1 or 0.
    /// </summary>
    public void ToggleSound() {
        soundOn = !soundOn;
        if (soundOn == true) {
            AudioListener.volume = 1;
        } else {
            AudioListener.volume = 0;
        }
        PlayerPrefs.SetInt("soundOn", soundOn ? 1 : 0);
    }

    /// <summary>
    /// Stopping first makes a repeated press restart the full one-second wait; StopCoroutine by
    /// name only stops coroutines that were started by name, so both calls use the string.
    /// </summary>
    public void ButtonWait() {
        StopCoroutine("PauseButtonCR");
        StartCoroutine("PauseButtonCR");
    }

    IEnumerator PauseButtonCR() {
        buttonReady = false;
        yield return new WaitForSeconds(1);
        buttonReady = true;
    }

    /// <summary>
    /// Ends the round when the given dot is the end of the joined chain; an empty chain is ignored.
    /// </summary>
    public void CheckLastDot(Dot thisDot)
    {
        if(lineDots.Count == 0)
        {
            return;
        }
        if (lineDots[lineDots.Count-1] == thisDot)
        {
            GameOver();
        }
    }

    void LateUpdate()
    {
        if(music)
        {
            // Easing by the difference times deltaTime approaches the target gradually; from pitch
            // -5 toward 1 at 60 fps, the first step is 6 × 1/60 = 0.1.
            music.pitch = music.pitch + (targetSoundSpeed - music.pitch) * Time.deltaTime * 1f;
        }
        if (state != "playing")
        {
            return;
        }
        speed = speed + (targetSpeed - speed) * Time.deltaTime;
        CheckDots();
        // At most one dot leaves the front per frame, and only once it and its connections are all
        // offscreen, so lines are not cut while still visible.
        if (lineDots.Count > 0 && lineDots[0].state == "offscreen" && lineDots[0].ConnectionsOffscreen())
        {
            lineDots[0].Disable();
            lineDots.RemoveAt(0);
        }
    }

    public void RecycleDot(Dot whichDot)
    {
        whichDot.Disable();
    }

    /// <summary>
    /// Spawns at the first inactive pooled dot. The first tutorial dot gets the hand hint at once;
    /// later hints are moved on by CheckContactPoint.
    /// </summary>
    public void AddDot(float xPos, float type)
    {
        for (int i = 0; i < dotPool.Count; i++)
        {
            if (!dotPool[i].gameObject.activeSelf)
            {
                dotPool[i].Init(new Vector3(xPos, startPos.y, startPos.z), type);
                if (tutorial)
                {
                    tutorialDots.Add(dotPool[i]);
                    if(tutorialDots.Count == 1)
                    {
                        gameObject.BroadcastMessage("HandShow", tutorialDots[tutorialId].transform, SendMessageOptions.DontRequireReceiver);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Removes only the first match and leaves the chain unchanged when the dot is not in it.
    /// </summary>
    public void ClearDot(Dot whichDot)
    {
        for(int i=0; i<lineDots.Count; i++)
        {
            if(lineDots[i] == whichDot){
                lineDots.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Turns one touch into at most one joined dot. The raycast hit is mapped to its Dot through
    /// parent objects, and a dot already in the chain is ignored, so a finger resting on a dot does
    /// not join it again every frame. A "bad" dot is passed to TouchHit instead of joining.
    /// </summary>
    void CheckContactPoint(Vector2 contactPoint)
    {
        ray = Camera.main.ScreenPointToRay(contactPoint);
        Transform hitTransform = null;        
        if (Physics.Raycast(ray, out hit))
        {
            hitTransform = hit.collider.transform;
        }
        Dot thisDot = null;
        if(hitTransform != null)
        {
            thisDot = hitTransform.GetComponentInParent<Dot>();
        }
        if (thisDot != null)
        {
            foreach (var dot in lineDots)
            {
                if (dot == thisDot)
                {
                    thisDot = null;
                }
            }
        }

        if (thisDot != null && thisDot)
        {
            if (thisDot.type == "bad")
            {
                thisDot.TouchHit();
            }
            else
            {
                // Each dot joined moves the hint on: tutorialId goes from 0 to 1 and then 2,
                // pointing at the next spawned dot if it exists, and the third join (id 3) ends
                // the tutorial and starts normal speed and music. Any dot counts, not only the
                // hinted one.
                if (tutorial)
                {
                    tutorialId++;
                    if (tutorialId > 2)
                    {
                        tutorial = false;
                        targetSpeed = startSpeed;
                        music.Play();
                        gameObject.BroadcastMessage("HandHide", SendMessageOptions.DontRequireReceiver);
                    }
                    else if(tutorialId < tutorialDots.Count)
                    {
                        gameObject.BroadcastMessage("HandShow", tutorialDots[tutorialId].transform, SendMessageOptions.DontRequireReceiver);
                    }
                }

                Dot lastDot = null;
                // Every later dot is linked both ways to the previous end of the chain and a line
                // is drawn between them; the first dot only grows. Each join scores 1 point, and a
                // star dot also adds a star.
                if (lineDots.Count > 0)
                {
                    lastDot = lineDots[lineDots.Count - 1];
                    lastDot.AddConnection(thisDot);
                    thisDot.AddConnection(lastDot);
                    if (thisDot.type == "star")
                    {
                        AddScore(1);
                        AddStars(1);
                    }
                    else
                    {
                        AddScore(1);
                    }
                    AddLine(1, lastDot, thisDot);
                }
                else
                {
                    thisDot.Grow();
                    AddScore(1);
                    if (thisDot.type == "star")
                    {
                        AddStars(1);
                    }
                }
                lineDots.Add(thisDot);
            }
        }
    }

    /// <summary>
    /// Places one particle emitter at each touch, emitting at 50, and sets the rest to 0;
    /// particlePool needs at least as many entries as there are touches.
    /// </summary>
    void MoveParticles()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Vector3 contactPointInWorld = Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position);
            ParticleChangeRate(particlePool[i], 50);
            particlePool[i].transform.position = contactPointInWorld + new Vector3(0, 0, 2);
        }
        for (int i = Input.touchCount; i < particlePool.Count; i++)
        {
            ParticleChangeRate(particlePool[i], 0);
        }
    }

    /// <summary>
    /// Every touch is tested every frame, so several fingers can join dots in the same frame.
    /// </summary>
    void CheckDots()
    {
        for (int i=0; i<Input.touchCount; i++)
        {
            CheckContactPoint(Input.GetTouch(i).position);
        }
    }

    /// <summary>
    /// Uses the first free pooled line and records it on dot1; with no free line, the two dots stay
    /// connected but nothing is drawn.
    /// </summary>
    void AddLine(float width, Dot dot1, Dot dot2) {
        for(int i=0; i<linePool.Count; i++)
        {
            if (!linePool[i].gameObject.activeSelf)
            {
                linePool[i].Init(width, dot1, dot2);
                dot1.SetLine(linePool[i]);
                break;
            }
        }
    }

    void AddScore(int howMuch) {
        score += howMuch;
        scoreUI.text = "" + score;
        // In speedrun each point raises the target speed by 0.1, up to 2.5, while IncreaseSpeed
        // lowers it by 0.075 per second.
        if (mode == "speedrun")
        {
            targetSpeed = Mathf.Clamp(targetSpeed + 0.1f, 1, maxSpeed);
        }
    }

    /// <summary>
    /// Moves the star-score mark 75 points past the current score.
    /// </summary>
    public void AddStarScore()
    {
        showStarScore = score + 75;
    }

    public void ShowWatermark(bool showIt)
    {
        foreach(var watermarkGO in watermark)
        {
            watermarkGO.SetActive(showIt);
        }
    }

    /// <summary>
    /// Begins a round. Bonus mode is chosen when the meter is full, and it also turns the tutorial
    /// off. The starting speed is .5 in the tutorial, 1.2 normally and 1.25 (half of 2.5) in bonus.
    /// speed is set straight to it, so there is no ramp from zero.
    /// </summary>
    public void StartGame() {
        ShowWatermark(false);
        if(bottomMatte)
        {
            bottomMatte.SetActive(true);
        }
        if (bonus >= 1)
        {
            mode = "bonus";
        }
        else
        {
            mode = "classic";
        }
        state = "playing";
        score = 0;
        bestScoreGO.SetActive(false);
        eTracker.IncrInt("games_started", 1, true);
        showStarScore = 25;
        starsRound = 0;
        if (mode == "bonus")
        {
            tutorial = false;
        }
        tutorialId = 0;
        tutorialDots = new List<Dot>();
        if (tutorial)
        {
            targetSpeed = .5f;
        }
        else
        {
            targetSpeed = startSpeed;
        }
        if (mode == "bonus")
        {
            targetSpeed = maxSpeed * 0.5f;
        }
        speed = targetSpeed;
        targetSoundSpeed = 1;
        if (music)
        {
            // Starting at pitch -5 lets LateUpdate ease it up toward 1; the gap of 6 shrinks to
            // about 0.3 after 3 seconds.
            music.pitch = -5;
            music.Play();
        }
        scoreUI.text = "" + score;
        if (starsRoundUI)
        {
            starsRoundUI.text = "";
        }
        Time.timeScale = 1;

        for (int i = 0; i < dotPool.Count; i++)
        {
            dotPool[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < linePool.Count; i++)
        {
            linePool[i].gameObject.SetActive(false);
        }

        eRandom.MakeRandom(true);
        for(int i=0; i<columns.Count; i++)
        {
            columns[i].ResetColumn();
            columns[i].Increment();
            // Turns each column's delay into an absolute time, shortened by speed; a delay of 2 at
            // speed 1.2 falls due about 1.67 s from now.
            columns[i].timeToAdd = Time.time + columns[i].timeToAdd / speed;
        }

        lineDots = new List<Dot>();

        gameObject.BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
        gameObject.BroadcastMessage("MenuShow", "Game", SendMessageOptions.DontRequireReceiver);
        
        // Cancelling first keeps a second StartGame from running two repeating IncreaseSpeed
        // calls.
        CancelInvoke("IncreaseSpeed");
        InvokeRepeating("IncreaseSpeed", 1, 1);
    }

    /// <summary>
    /// Called once per second during a round. Classic adds 0.0235 until the score passes 100, then
    /// 0.007, so going from 1.2 to 2.5 takes about 55 s at the faster rate. Bonus adds 0.1 and
    /// reaches 2.5 in about 13 s.
    /// </summary>
    void IncreaseSpeed()
    {
        if (tutorial)
        {
            return;
        }
        switch (mode)
        {
            case "classic":
                if(score > 100)
                {
                    targetSpeed = Mathf.Clamp(targetSpeed + 0.007f, 1, maxSpeed);
                }
                else
                {
                    targetSpeed = Mathf.Clamp(targetSpeed + 0.0235f, 1, maxSpeed);
                }
                break;
            case "speedrun":
                targetSpeed = Mathf.Clamp(targetSpeed - 0.075f, startSpeed, maxSpeed);
                break;
            case "bonus":
                targetSpeed = Mathf.Clamp(targetSpeed + 0.1f, startSpeed, maxSpeed);
                break;
        }
        if(state == "playing")
        {
            // Pitch follows targetSpeed / 2.4, clamped from 1 to 1.5, so it stays at 1 until the
            // target passes 2.4; a target of 2.5 gives about 1.04.
            targetSoundSpeed = Mathf.Clamp(targetSpeed / (startSpeed * 2), 1, 1.5f);
            if(targetSoundSpeed == 1 && music)
            {
                music.pitch = targetSoundSpeed;
            }
        }
        
    }

    /// <summary>
    /// Saves a new best when the current score beats the stored one; in Start the score is 0, so it
    /// only shows the stored value.
    /// </summary>
    void ShowBestScore()
    {
        bestScoreGO.SetActive(true);
        int bestScore = PlayerPrefs.GetInt("bestScore", 0);
        if (score > bestScore)
        {
            bestScore = score;
            PlayerPrefs.SetInt("bestScore", bestScore);
        }
        bestScoreUI.text = "" + bestScore;
    }

    /// <summary>
    /// Each progress value is a percentage of a fixed goal, clamped from 0 to 100; a lastScore of
    /// 250 against the 500 goal reports 50. Classic and other modes send the score to different
    /// boards. Quest progress counts only when the current theme's name equals the current quest.
    /// </summary>
    void ReportProgress()
    {
        int bestScore = PlayerPrefs.GetInt("bestScore", 0);
        eSocial.ReportProgress("CgkIyoKsvogBEAIQCw", Mathf.Clamp((lastScore / 100f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQAg", Mathf.Clamp((lastScore / 500f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQAw", Mathf.Clamp((lastScore / 1000f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQBA", Mathf.Clamp((eTracker.GetInt("dots_joined", 0) / 1000f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQBQ", Mathf.Clamp((eTracker.GetInt("dots_joined", 0) / 10000f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQBw", Mathf.Clamp((eTracker.GetInt("stars_collected", 0) / 100f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQCA", Mathf.Clamp((eTracker.GetInt("stars_collected", 0) / 1000f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQCQ", Mathf.Clamp((eTracker.GetInt("games_started", 0) / 100f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQDA", Mathf.Clamp((eTracker.GetInt("games_started", 0) / 500f) * 100f, 0, 100));
        eSocial.ReportProgress("CgkIyoKsvogBEAIQCg", Mathf.Clamp((eTracker.GetInt("games_started", 0) / 1000f) * 100f, 0, 100));
        if(mode == "classic")
        {
            eSocial.ReportScore(lastScore, "CgkIyoKsvogBEAIQAQ");
        }
        else
        {
            eSocial.ReportScore(lastScore, "CgkIyoKsvogBEAIQGA");
            eSocial.ReportProgress("CgkIyoKsvogBEAIQGQ", Mathf.Clamp((lastScore / 100f) * 100f, 0, 100));
        }
        eQuests.UpdateQuests();
        if(currentTheme.name == eQuests.current)
        {
            // The dots joined this round, never negative, so the cast to uint does not wrap.
            uint progress = (uint)DotsJoined();
            eQuests.IncrementEvent("CgkIyoKsvogBEAIQDQ", progress);
        }
    }

    /// <summary>
    /// Score counts one per joined dot and star, while starsRound holds the stars doubled when the
    /// doubler is owned, so they are halved back before they are taken off.
    /// </summary>
    int DotsJoined()
    {
        return score - (starDoubler ? starsRound / 2 : starsRound);
    }

    /// <summary>
    /// Sets the divisor to five times the average dots per game, clamped from 20 to 1000; an
    /// average of 60 gives 300.
    /// </summary>
    void CalcBonusDivisor()
    {
        float average = (eTracker.GetInt("dots_joined", 0) * 1f) / (eTracker.GetInt("games_started", 0));
        bonusDivisor = Mathf.Clamp(average, 20f, 1000f) * 5;
        print("Average: " + average + ", bonusDivisor: " + bonusDivisor);
    }

    /// <summary>
    /// Adds the score divided by bonusDivisor and keeps the meter between 0 and 1; 40 points with a
    /// divisor of 100 add 0.4.
    /// </summary>
    void AddBonus(int howMuch)
    {
        bonus = Mathf.Clamp(bonus + (howMuch / bonusDivisor), 0f, 1f);
        PlayerPrefs.SetFloat("bonus", bonus);
    }

    /// <summary>
    /// After a non-classic round the divisor rises by 100, kept from 100 to 1500 (100 becomes 200),
    /// so the next bonus takes more points to fill.
    /// </summary>
    void ResetBonus()
    {
        bonusDivisor = Mathf.Clamp(bonusDivisor + 100, 100, 1500);
        PlayerPrefs.SetFloat("bonusDivisor", bonusDivisor);
        bonus = 0;
        PlayerPrefs.SetFloat("bonus", bonus);
    }

    /// <summary>
    /// Setting state to "menu" first stops touch handling and round counting at once. lastScore is
    /// set before AddBonus and ReportProgress read it, topSpeed is read before targetSpeed is
    /// zeroed, and starsRound is still intact for DotsJoined and analytics.
    /// </summary>
    public void GameOver() {
        state = "menu";
        CancelInvoke("IncreaseSpeed");
        lastScore = score;
        if(mode == "classic")
        {
            AddBonus(lastScore);
            if(lastScore < 10)  //quit very early
            {
                tutorial = true;
            }
        }
        else
        {
            ResetBonus();
        }
        // Dots joined this round, matching the quest progress and the analytics "dots" value below.
        eTracker.IncrInt("dots_joined", DotsJoined(), true);
        ShowBestScore();
        float topSpeed = PlayerPrefs.GetFloat("topSpeed", 0);
        if (targetSpeed > topSpeed)
        {
            topSpeed = targetSpeed;
            PlayerPrefs.SetFloat("topSpeed", topSpeed);
        }
        targetSpeed = 0;
        targetSoundSpeed = 0f;
        speed = 0;
        // The two-second delay leaves the end of the round on screen before the menu and any
        // interstitial appear.
        Invoke("ShowMainMenu", 2);
        ReportProgress();
        int dots = DotsJoined();
        Analytics.CustomEvent("game_over", new Dictionary<string, object>
        {
            { "score", score },
            { "dots", dots },
            { "stars", starsRound },
            { "version", version },
            { "death", deathType }
        });
    }

    /// <summary>
    /// Captions the screenshot with lastScore, the score from the most recent GameOver.
    /// </summary>
    public void Share()
    {
        eShare.ShareScreenshot("Join The Dots", "I just scored " + lastScore + " in #jointhedots https://jointhedots.example");
    }

    void TakeScreenshot()
    {
        StartCoroutine("TakeScreenshotCR");
    }

    /// <summary>
    /// Waiting for the end of the frame lets rendering finish before the capture.
    /// </summary>
    IEnumerator TakeScreenshotCR()
    {
        yield return new WaitForEndOfFrame();
        eShare.TakeScreenshot();
    }

    /// <summary>
    /// Shows an interstitial only when ads are on, then picks one menu in priority order: a ready
    /// special, then the Themes hint, then Main.
    /// </summary>
    void ShowMainMenu()
    {
        if (adsOn) {
            eAds.InterShow();
        }
        if (bottomMatte)
        {
            bottomMatte.SetActive(false);
        }
        ShowWatermark(true);
        if (eSpecial.ready)
        {
            ShowSpecial();
        }
        else if (hintTheme == 0 && stars >= 10)
        {
            gameObject.BroadcastMessage("MenuShow", "Themes", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            gameObject.BroadcastMessage("MenuShow", "Main", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Returns at once when the theme is already current, so its music is not restarted. The first
    /// theme other than "Default" sets the hint flag for good. The theme name is saved for the next
    /// launch.
    /// </summary>
    public void SetTheme(Theme newTheme)
    {
        if(currentTheme == newTheme)
        {
            return;
        }
        if(hintTheme == 0 && newTheme.name != "Default")
        {
            hintTheme = 1;
            PlayerPrefs.SetInt("hintTheme", hintTheme);
        }
        currentTheme = newTheme;
        PlayerPrefs.SetString("currentTheme", currentTheme.name);
        ApplyTheme();
    }

    /// <summary>
    /// Copies the theme's colors, sprite and music, restarts the music at normal pitch, and
    /// broadcasts UpdateUI so other components pick up the new look.
    /// </summary>
    void ApplyTheme()
    {
        backColor = currentTheme.backColor;
        dotColor = currentTheme.dotColor;
        gradientColor = currentTheme.gradientColor;
        badColor = currentTheme.badColor;
        lineColor = currentTheme.lineColor;
        collectColor = currentTheme.collectColor;
        dotCollect = currentTheme.dotCollect;
        music.clip = currentTheme.music;
        music.pitch = 1;
        targetSoundSpeed = 1;
        music.Play();
        gameObject.BroadcastMessage("UpdateUI", SendMessageOptions.DontRequireReceiver);
    }

    public void ChangeMenu(string whichMenu)
    {
        gameObject.BroadcastMessage("MenuShow", whichMenu, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// During play, the tracker counts stars before doubling. Only positive amounts are doubled, so
    /// spending is not: with the doubler, +1 adds 2 but -10 takes 10. The total never drops below 0
    /// and is saved on every call.
    /// </summary>
    public void AddStars(int howMany)
    {
        if (state == "playing")
        {
            eTracker.IncrInt("stars_collected", howMany, false);
        }
        if(howMany > 0 && starDoubler)
        {
            howMany *= 2;
        }
        stars += howMany;
        if (state == "playing")
        {
            starsRound += howMany;
            if (starsRoundUI)
            {
                starsRoundUI.text = "+" + starsRound;
            }
        }
        if(stars < 0)
        {
            stars = 0;
        }
        PlayerPrefs.SetInt("stars", stars);
        if (starsUI)
        {
            starsUI.text = "" + stars;
        }
    }

    /// <summary>
    /// Passes the pause state to eGift along with the two fixed texts it is given.
    /// </summary>
    public void AddNotification(bool pauseState)
    {
        eGift.AddNotification(pauseState, "...and a quick game to sharpen the reflexes?", "Your free stars are ready!");
    }

    void OnApplicationPause(bool pauseState)
    {
        Debug.Log("GAMECONTROL:  OnApplicationPause " + pauseState);
        AddNotification(pauseState);
    }

    void OnApplicationQuit()
    {
        Debug.Log("GAMECONTROL:  OnApplicationQuit ");
        // Quitting is passed on as a pause, the same as the app going to the background.
        AddNotification(true);
    }
}
