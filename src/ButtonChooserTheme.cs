using System.Collections.Generic;
using UnityEngine;

public class ButtonChooserTheme : MonoBehaviour
{
    // main menu - choose which personal button to show
    public GameObject restoreGO;
    public GameObject noAdsGO;
    public GameObject doublerGO;

    // logic
    private GameControl gameControl;
    private List<GameObject> buttonList;

    private void Start()
    {
        gameControl = FindObjectOfType<GameControl>();
        ChooseButtons();
    }

    /// <summary>
    /// Unlike ButtonChooser there is no limit, so every offer that applies is shown; restoreGO is
    /// only ever hidden.
    /// </summary>
    private void ChooseButtons()
    {
        if (gameControl == null)
            return;

        // put all the possible buttons into the list
        buttonList = new List<GameObject>();
        restoreGO.SetActive(false);
        noAdsGO.SetActive(false);
        doublerGO.SetActive(false);

        // Both purchase buttons need the purchase service ready and are hidden once the purchase
        // is owned.
        if (gameControl.adsOn && eIAP.ready)
            buttonList.Add(noAdsGO);
        if (!gameControl.starDoubler && eIAP.ready)
            buttonList.Add(doublerGO);

        // turn on all buttons in playerMenu
        foreach (GameObject listGO in buttonList)
            listGO.SetActive(true);
    }

    /// <summary>
    /// Re-runs when the menu is shown so owned purchases drop out.
    /// </summary>
    private void OnEnable()
    {
        ChooseButtons();
    }
}
