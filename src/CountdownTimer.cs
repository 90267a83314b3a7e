/*
 * Counts down each frame to a time set from outside, showing the remaining seconds and,
 * optionally, a speed-up price on sibling texts. When the time is reached it invokes a UnityEvent
 * once and goes idle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CountdownTimer : MonoBehaviour 
{
    [HideInInspector]
    public int finalTime = -1;
    public List<GameObject> contentSizeFitters;
    public GameObject speedUpPrice;
    public UnityEngine.Events.UnityEvent callback;

    void Update()
    {
        if (finalTime == -1)
            return;
        
        int currentTime = Helpers.GetCurrentTime();

        // finalTime is only cleared to -1 when a callback exists. Otherwise the reached state is
        // simply checked again each frame, with no text update.
        if (currentTime >= finalTime)
        {
            if (callback != null)
            {
                callback.Invoke();
                finalTime = -1;
            }
        }
        else
        {
            Text text = GetComponent<Text>();
            if (text != null)
            {
                // The remaining time, not the finish time, is formatted. For example, finalTime
                // 1000 at current time 940 shows 60 seconds.
                text.text = Helpers.SecondsToHHMMSS(finalTime - currentTime);
                if (speedUpPrice != null)
                {
                    Text speedUpText = speedUpPrice.GetComponent<Text>();
                    if (speedUpText)
                        speedUpText.text = Helpers.GetSpeedUpCost(finalTime - currentTime).ToString();
                }
                // Rebuilds each listed layout immediately so fitted containers resize to the new
                // text width in the same frame.
                for (int i = 0; i < contentSizeFitters.Count; i++)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(contentSizeFitters[i].transform as RectTransform);
            }
        }
    }
}
