/*
 * Picks which of the assigned menu buttons to show each time the object is enabled, going by each
 * button's GameObject name and by ad, purchase and gift state read from GameControl and the eAds,
 * eIAP and eGift classes. Every button is switched off first. Gift buttons with bonuses ready
 * claim slots ahead of the rest. The remaining slots are filled by random survivors from the
 * candidate list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonDisplay : MonoBehaviour
{
    // main menu - choose which personal button to show
    public GameObject[] buttons;
    /// <summary>
    /// Total number of buttons shown at once, forced gift buttons included.
    /// </summary>
    public int maxButtons = 1;

    // logic
    private List<GameObject> buttonList;
    private List<GameObject> forceList;
    private GameControl gameControl;

    private void Start()
    {
        gameControl = FindObjectOfType<GameControl>();
        ChooseButtons();
    }

    /// <summary>
    /// On the first enable, OnEnable runs before Start, so gameControl is still null and the call
    /// returns; Start then makes the first real choice.
    /// </summary>
    private void ChooseButtons()
    {
        if (gameControl == null)
            return;

        // put all the possible buttons into the list
        buttonList = new List<GameObject>();
        forceList = new List<GameObject>();
        foreach (GameObject gameObjectButton in buttons)
        {
            switch (gameObjectButton.name)
            {
                case "Gift":
                    if (eGift.BonusesReady() > 0)
                        forceList.Add(gameObjectButton);
                    else
                        buttonList.Add(gameObjectButton);

                    break;
                case "Facebook":
                    buttonList.Add(gameObjectButton);
                    break;
                case "Earn":
                    if (eAds.VideoIsReady())
                        buttonList.Add(gameObjectButton);
                    break;
                case "NoAds":
                    if (gameControl.adsOn && eIAP.ready)
                        buttonList.Add(gameObjectButton);
                    break;
                case "Doubler":
                    if (!gameControl.starDoubler && eIAP.ready)
                        buttonList.Add(gameObjectButton);
                    break;
                case "RestoreIAP":
                    break;
                // Names not listed above are always candidates, while RestoreIAP is only switched
                // off and never added.
                default:
                    buttonList.Add(gameObjectButton);
                    break;
            }

            // turn button off at start
            gameObjectButton.SetActive(false);
        }

        // pick random buttons
        int slotsLeft = maxButtons;
        foreach (GameObject gameObjectForce in forceList)
            if (slotsLeft > 0)
            {
                gameObjectForce.SetActive(true);
                slotsLeft--;
            }

        // Random.Range with ints excludes its upper bound, so any index can be removed. Example:
        // maxButtons 1 and a ready gift leave slotsLeft 0, so every candidate is removed.
        if (buttonList.Count > slotsLeft)
            while (buttonList.Count > slotsLeft)
                buttonList.RemoveAt(Random.Range(0, buttonList.Count));

        // turn on all buttons in playerMenu
        foreach (GameObject listGO in buttonList)
            listGO.SetActive(true);
    }

    private void OnEnable()
    {
        ChooseButtons();
    }
}
