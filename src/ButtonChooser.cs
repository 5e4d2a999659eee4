using System.Collections.Generic;
using UnityEngine;

public class ButtonChooser : MonoBehaviour
{
    // main menu - choose which personal button to show
    public GameObject earnGO;
    public GameObject facebookGO;
    public GameObject noAdsGO;
    public GameObject doublerGO;
    public GameObject soundGO;

    // logic
    private List<GameObject> buttonList;
    private GameControl gameControl;
    /// <summary>
    /// Only one of the personal buttons is shown at a time.
    /// </summary>
    private int maxButtons = 1;

    private void Start()
    {
        gameControl = FindObjectOfType<GameControl>();
        ChooseButtons();
    }

    private void ChooseButtons()
    {
        if (gameControl == null)
            return;

        // Everything is switched off first so a re-run from OnEnable never leaves an earlier pick
        // visible.
        buttonList = new List<GameObject>();
        earnGO.SetActive(false);
        noAdsGO.SetActive(false);
        facebookGO.SetActive(false);
        doublerGO.SetActive(false);
        soundGO.SetActive(false);

        // put all the possible buttons into the list
        // earn
        if (eAds.VideoIsReady())
            buttonList.Add(earnGO);

        // noAds
        if (gameControl.adsOn && eIAP.ready)
            buttonList.Add(noAdsGO);

        // 2x
        if (!gameControl.starDoubler && eIAP.ready)
            buttonList.Add(doublerGO);

        // facebook
        buttonList.Add(facebookGO);

        // pick one of the buttons at random to turn on
        while (buttonList.Count > maxButtons)
            buttonList.RemoveAt(Random.Range(0, buttonList.Count));

        // sound
        if (buttonList.Count < maxButtons)
            buttonList.Add(soundGO);

        // turn on all buttons in playerMenu
        foreach (GameObject listGO in buttonList)
            listGO.SetActive(true);
    }

    /// <summary>
    /// Re-picks every time the menu is shown, since ad and purchase readiness may have changed.
    /// </summary>
    private void OnEnable()
    {
        ChooseButtons();
    }
}
