using UnityEngine;

/// <summary>
/// The tutorial's pointer: shown on a dot, it follows the dot as it falls until hidden.
/// </summary>
public class Hand : MonoBehaviour
{
    public GameObject pointer;
    private Transform target;

    private void HandShow(Transform dot)
    {
        target = dot;
        pointer.SetActive(true);
        Update();
    }

    private void HandHide()
    {
        target = null;
        pointer.SetActive(false);
    }

    private void Update()
    {
        if (target)
            pointer.transform.position = target.position;
    }
}
