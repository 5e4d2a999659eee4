/*
 * Shows the reward on its child label as a plus sign and number, doubled when starDoubler is set;
 * for example, reward 25 shows "+50". It refreshes in Awake and on every enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class EarnText : MonoBehaviour
{
    private Text myLabel;
    private GameControl gameControl;

    private void Awake()
    {
        gameControl = FindObjectOfType<GameControl>();
        myLabel = gameObject.GetComponentInChildren<Text>();
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (myLabel)
        {
            var useReward = gameControl.reward;
            if (gameControl.starDoubler) useReward *= 2;
            myLabel.text = "+" + useReward;
        }
    }

    private void OnEnable()
    {
        UpdateUI();
    }
}
