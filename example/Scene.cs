/*
 * Builds a scene in code under one GameControl root and plays it from text commands. Build must
 * run first: it clears the Host, opens the prefs file, sets every GameControl field while the Host
 * is asleep, and only then wakes the scene, so each Awake sees a finished scene. Run turns each
 * command into frames, touches, button calls or application messages. Status reads the result back
 * as one line.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds the scene that the engine would load (art is blank: named sprites
/// and clips with no content) and plays it from typed commands.
/// </summary>
public static class Scene
{
    public static GameControl Build(string prefsFile)
    {
        // Clear puts the Host to sleep, so the AddComponent calls below run no Awake or OnEnable
        // until Wake at the end; filling fields first relies on that.
        Host.Clear();
        // Opened before any script wakes, so the scripts' first PlayerPrefs reads see the file's
        // values; a missing file gives empty prefs.
        PlayerPrefs.Open(prefsFile);
        var root = new GameObject("GameControl");
        var game = root.AddComponent<GameControl>();
        // Prefabs are separate inactive roots, not children of root, so Status, which searches
        // under the GameControl object, never lists them.
        game.dotPrefab = DotPrefab();
        game.linePrefab = Prefab("Line");
        game.linePrefab.gameObject.AddComponent<Line>();
        Paint(game.linePrefab.gameObject.AddComponent<SpriteRenderer>(), ColorChanger.ColorType.Line);
        game.particlePrefab = Prefab("Effect");
        game.particlePrefab.gameObject.AddComponent<ParticleSystem>();
        game.particlePrefab.gameObject.AddComponent<CFX_AutoDestructShuriken>();
        // Paint hands back the component it was given, so each text is created, given a
        // ColorChanger and stored in one expression.
        game.scoreUI = Paint(Child(root, "Score").AddComponent<Text>(), ColorChanger.ColorType.Dot);
        game.starsUI = Paint(Child(root, "Stars").AddComponent<Text>(), ColorChanger.ColorType.Dot);
        game.starsRoundUI = Paint(Child(root, "StarsRound").AddComponent<Text>(), ColorChanger.ColorType.Dot);
        game.bestScoreGO = Paint(Child(root, "BestScore").AddComponent<Text>(), ColorChanger.ColorType.Dot).gameObject;
        game.bottomMatte = Paint(Child(root, "BottomMatte").AddComponent<MeshRenderer>(), ColorChanger.ColorType.Background).gameObject;
        game.bottomMatte.GetComponent<MeshRenderer>().sharedMaterial = new Material { name = "matte" };
        game.watermark = new[] { Child(root, "Watermark") };
        // Both sources sit on one object, so GameControl holds each by its own field;
        // GetComponent<AudioSource> on root would give the music one, added first.
        game.music = root.AddComponent<AudioSource>();
        game.sfx = root.AddComponent<AudioSource>();
        game.rewardSound = new AudioClip { name = "reward" };
        // A Theme's name is its object's name, so Default and Night are the names that Press
        // matches; only Night gets a collect sprite.
        AddTheme(root, "Default", Color.black, Color.white, new Color(0.1f, 0.1f, 0.3f), Color.red, null);
        AddTheme(root, "Night", new Color(0.05f, 0.05f, 0.2f), new Color(0.9f, 0.9f, 0.5f), new Color(0.3f, 0.1f, 0.4f), new Color(1, 0.4f, 0), new Sprite { name = "ring" });
        Child(root, "Version").AddComponent<Text>();
        var background = Child(root, "Background");
        background.AddComponent<Image>();
        background.AddComponent<GradientUI>();
        Paint(background.GetComponent<Image>(), ColorChanger.ColorType.Background);
        var hand = Child(root, "Hand").AddComponent<Hand>();
        // The pointer starts inactive, so Status prints hand=- until Hand shows it.
        hand.pointer = Child(hand.gameObject, "Pointer", false);
        hand.pointer.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "hand" };
        AddMenus(Child(root, "Menus"));
        // Only active objects are woken: Themes, Game, Reward, Special, Pointer and the prefabs
        // get no Awake until they are activated or copied and activated.
        Host.Wake();
        return game;
    }

    static void AddMenus(GameObject menus)
    {
        // Main is the only panel left active, so it is the menu shown at start.
        menus.AddComponent<Menu>();
        var main = Child(menus, "Main");
        var chooser = main.AddComponent<ButtonChooser>();
        chooser.earnGO = Child(main, "Earn");
        chooser.facebookGO = Child(main, "Facebook");
        chooser.noAdsGO = Child(main, "NoAds");
        chooser.doublerGO = Child(main, "Doubler");
        chooser.soundGO = Child(main, "Sound");
        var display = Child(main, "Display").AddComponent<ButtonDisplay>();
        // The buttons are made in this order, so buttons[0] is Gift and buttons[5] is RestoreIAP.
        display.buttons = new[] { "Gift", "Facebook", "Earn", "NoAds", "Doubler", "RestoreIAP" }.Select(n => Child(display.gameObject, n)).ToArray();
        var themes = Child(menus, "Themes", false).AddComponent<ButtonChooserTheme>();
        themes.restoreGO = Child(themes.gameObject, "RestoreIAP");
        themes.noAdsGO = Child(themes.gameObject, "NoAds");
        themes.doublerGO = Child(themes.gameObject, "Doubler");
        Child(menus, "Game", false);
        var reward = Child(menus, "Reward", false);
        reward.AddComponent<Text>();
        reward.AddComponent<EarnText>();
        Child(menus, "Special", false);
    }

    static void AddTheme(GameObject root, string name, Color back, Color dot, Color gradient, Color bad, Sprite collect)
    {
        var theme = Child(root, name).AddComponent<Theme>();
        theme.backColor = back;
        theme.dotColor = theme.lineColor = theme.collectColor = dot;
        theme.gradientColor = gradient;
        theme.badColor = bad;
        theme.dotCollect = collect;
        theme.music = new AudioClip { name = name };
    }

    /// <summary>
    /// Dot, its three looks (each a sprite and a sphere), the collect sprite and its particles.
    /// </summary>
    static Transform DotPrefab()
    {
        var prefab = Prefab("Dot");
        var dot = prefab.gameObject.AddComponent<Dot>();
        // Each look has its own SphereCollider, so a ray hits a look, and Line.Init reaches the
        // Dot through GetComponentInParent.
        dot.visibleObject = Look(prefab.gameObject, "visibleObject", ColorChanger.ColorType.Dot);
        dot.badObject = Look(prefab.gameObject, "badObject", ColorChanger.ColorType.Bad);
        dot.starObject = Look(prefab.gameObject, "starObject", ColorChanger.ColorType.Dot);
        dot.collectSprite = Child(prefab.gameObject, "collect").AddComponent<SpriteRenderer>();
        Paint(Child(prefab.gameObject, "particle").AddComponent<ParticleSystem>(), ColorChanger.ColorType.Dot);
        return prefab;
    }

    static GameObject Look(GameObject dot, string name, ColorChanger.ColorType color)
    {
        var look = Child(dot, name);
        Paint(look.AddComponent<SpriteRenderer>(), color).sprite = new Sprite { name = name };
        look.AddComponent<SphereCollider>();
        return look;
    }

    /// <summary>
    /// Prefabs are inactive, so they never run; their copies are what the game uses.
    /// </summary>
    static Transform Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab.transform;
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var child = new GameObject(name);
        // Parenting moves the child out of Host.roots and into the parent's children. SetActive
        // comes after, so an inactive flag applies to a child, not a root.
        child.transform.parent = parent.transform;
        child.SetActive(active);
        return child;
    }

    static T Paint<T>(T component, ColorChanger.ColorType color) where T : Component
    {
        component.gameObject.AddComponent<ColorChanger>().useColor = color;
        return component;
    }

    /// <summary>
    /// Runs one command; false once the player quits.
    /// </summary>
    public static bool Run(GameControl game, string command)
    {
        // Repeated spaces are dropped; a blank line yields no words, so FirstOrDefault is null and
        // the help text is printed.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "wait":
                // At timeScale 1 a Step is 1/60 s, so wait 0.5 runs 30 frames. If the game changes
                // timeScale, the count stays S×60 frames while game time moves S×timeScale.
                for (var frames = Math.Round(Number(words[1]) * 60); frames > 0; frames--)
                    Host.Step();
                break;
            case "touch":
                // A touch replaces any earlier one and stays down over later frames until lift;
                // the camera maps screen to world one to one, so X and Y are world units.
                Input.touches.Clear();
                Input.touches.Add(new Touch { position = new Vector2(Number(words[1]), Number(words[2])) });
                break;
            case "lift":
                Input.touches.Clear();
                break;
            case "press":
                Press(game, words);
                break;
            case "pause":
            case "resume":
                Host.SendAll("OnApplicationPause", words[0] == "pause");
                break;
            case "quit":
                Host.SendAll("OnApplicationQuit");
                return false;
            default:
                Console.WriteLine("commands: wait S | touch X Y | lift | press METHOD [ARG] | pause | resume | quit");
                break;
        }
        return true;
    }

    /// <summary>
    /// What a scene button does: calls GameControl's public method, with its argument as an int,
    /// bool, string or Theme (by the theme's name).
    /// </summary>
    static void Press(GameControl game, string[] words)
    {
        // A missing name becomes an empty string, which matches no method, so the command prints
        // no such button.
        var method = typeof(GameControl).GetMethod(words.ElementAtOrDefault(1) ?? "");
        if (method == null)
        {
            Console.WriteLine("no such button");
            return;
        }
        // Every parameter is built from the same third word, so a button takes zero or one
        // argument; press METHOD 3 gives 3 to an int parameter, and an unknown theme name passes
        // null.
        var arguments = method.GetParameters().Select(p => p.ParameterType == typeof(Theme)
            ? game.themes.FirstOrDefault(t => t.name == words[2])
            : Convert.ChangeType(words[2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        method.Invoke(game, arguments);
    }

    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    static string Point(Vector3 position) { return FormattableString.Invariant($"{position.x:0.00},{position.y:0.00}"); }

    /// <summary>
    /// The line printed after each command.
    /// </summary>
    public static string Status(GameControl game)
    {
        // The shown panel is the first active child of the Menu's object; when none is active,
        // Object's bool conversion prints menu=-.
        var shown = game.GetComponentInChildren<Menu>().transform.Cast<Transform>().FirstOrDefault(p => p.gameObject.activeSelf);
        var pointer = game.GetComponentInChildren<Hand>().pointer;
        var dots = game.GetComponentsInChildren<Dot>().Select(d => d.type + "@" + Point(d.transform.position));
        // best is read from PlayerPrefs, not from GameControl, so it shows the saved value after
        // each command.
        return FormattableString.Invariant($"menu={(shown ? shown.name : "-")} state={game.state} mode={game.mode} score={game.score} stars={game.stars} best={PlayerPrefs.GetInt("bestScore", 0)} speed={game.speed:0.00} theme={game.currentTheme.name} sound={(game.soundOn ? "on" : "off")} hand={(pointer.activeSelf ? Point(pointer.transform.position) : "-")} lines={game.GetComponentsInChildren<Line>().Length} dots={string.Join(" ", dots)}");
    }
}
