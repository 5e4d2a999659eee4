/*
 * Spawns dots for one horizontal position on a self-repeating timer. ResetColumn fills two
 * parallel random lists, delays and types. Increment reads the next pair, wrapping at the list
 * end, and schedules AddDot, which hands xPos and type to GameControl and calls Increment again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Column : MonoBehaviour
{
    public float xPos;
    public float timeToAdd;

    // dots need to be returned to pool
    // store timeToAdd and type to use later
    private List<float> deltaTimeList;
    private List<float> typeList;

    public int index;
    public float type;

    private GameControl gameControl;

    private void Awake()
    {
        gameControl = FindObjectOfType<GameControl>();
    }

    public void Init(float newXpos)
    {
        CancelInvoke("AddDot");
        xPos = newXpos;
        ResetColumn();
    }

    public void Increment()
    {
        index++;
        if (index >= deltaTimeList.Count)
            index = 0;
        timeToAdd = deltaTimeList[index];
        type = typeList[index];

        CancelInvoke("AddDot");
        // Example: timeToAdd 0.5 and speed 2 give (0.8 + 0.5) / 2 = 0.65 seconds.
        Invoke("AddDot", (0.8f + timeToAdd) / gameControl.speed);
    }

    private void AddDot()
    {
        gameControl.AddDot(xPos, type);
        Increment();
    }

    public void ResetColumn()
    {
        deltaTimeList = eRandom.MakeList(0, 1.75f, 10000);
        typeList = eRandom.MakeList(0, 100, 10000);
        // Starting at -1 makes the first Increment read index 0.
        index = -1;
    }
}
