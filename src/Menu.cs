using UnityEngine;

/// <summary>
/// Holds the menu panels; MenuShow shows the one of that name and hides the others.
/// </summary>
public class Menu : MonoBehaviour
{
    private void MenuShow(string menuName)
    {
        foreach (Transform panel in transform)
            panel.gameObject.SetActive(panel.name == menuName);
    }
}
