/*
 * A rating prompt window: CheckRateMeWindow schedules it on the main GUI, and its buttons either
 * open the store page and stop further prompts, or postpone it until the cancel count reaches the
 * configured limit, after which the no button becomes a permanent refusal.
 */
using System.Linq;
using System;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class RateMeWindow : Window
{
    GameObject _buttonYes;

    GameObject _buttonNo;

    void Awake()
    {
        _buttonYes = transform.Find("Bubble/GreenYes").gameObject;
        _buttonNo = transform.Find("Bubble/GreenNo").gameObject;
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);

        if (GameState.Instance.RateMeCanceledTimes >= Convert.ToInt32(GameConfiguration.GetCustomVariable("reteme_cancel_times")))
        {
            _buttonNo.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("rate_me_never");
        }
    }

    public static void CheckRateMeWindow()
    {
        if (GameManager.instance.TutorialIsActive || GameState.Instance.RateMeDontShow)
            return;
        int now = Helpers.GetCurrentTime();

        // Needs at least one taken hero chest and a gap of 86400 (60*60*24) clock units since the
        // last postponement.
        if (GameState.Instance.heroChests.list.Count(chest => chest.is_taken) > 0 && now >= GameState.Instance.RateMeLastTime + 60*60*24)
        {
            GameManager.instance.GUI.GetComponent<MainGUI>().StartCoroutine("ScheduleRateMeWindow");
        }
    }

    public void RateMeYes()
    {
        Application.OpenURL("market://details?id=com.talrinix.game.free.superfarm_heroes");
        GameState.Instance.RateMeDontShow = true;
        closeWindow(false);
    }

    /// <summary>
    /// With a limit of 3, presses at counts 0, 1 and 2 each postpone and count up; at count 3 the
    /// button already shows the never text and the press opts out for good.
    /// </summary>
    public void RateMeNever()
    {
        if (GameState.Instance.RateMeCanceledTimes >= Convert.ToInt32(GameConfiguration.GetCustomVariable("reteme_cancel_times")))
        {
            GameState.Instance.RateMeDontShow = true;
            closeWindow(false);
        }
        else
        {
            GameState.Instance.RateMeLastTime = Helpers.GetCurrentTime();
            GameState.Instance.RateMeCanceledTimes++;
            closeWindow(false);
        }
    }
}
