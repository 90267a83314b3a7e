/*
 * Shows a five-slot daily reward streak, lets the player take today's reward once, then switches
 * to a countdown to the next one. GameState keeps the streak day and next bonus time.
 * TakeDailyBonus advances both, and CanTakeDailyBonus reads them and may reset the streak. Whether
 * the take button or the close button is visible records whether today's reward was taken, which
 * closeWindow relies on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusWindow : Window
{
    const int SLOT_TYPE_TAKEN = 0;
    const int SLOT_TYPE_CURRENT = 1;
    const int SLOT_TYPE_DISABLED = 2;

    List<GameObject> _slots;
    Color _disabledDayColor;
    Color _activeDayColor;
    Color _disabledCountColor;
    Color _activeCountColor;
    Color _disabledImageColor;
    Color _activeImageColor;
    GameObject _timerHeader;
    GameObject _timerText;
    GameObject _rewardHeader;
    GameObject _rewardIcon;
    GameObject _rewardText;
    GameObject _closeButton;
    GameObject _takeRewardButton;
    DailyRewardConfiguration _currentReward;
    GameObject _currentSlot;
    
    void Awake()
    {
        _slots = new List<GameObject>() {
            transform.Find("1stDaySlot").gameObject,
            transform.Find("2ndDaySlot").gameObject,
            transform.Find("3rdDaySlot").gameObject,
            transform.Find("4thDaySlot").gameObject,
            transform.Find("5thDaySlot").gameObject
        };
        // The active and disabled colors are sampled from the second and third slots as laid out
        // in the scene. Those slots must show those two states before any redraw changes them.
        _disabledDayColor = transform.Find("3rdDaySlot/TextDayCount").GetComponent<Text>().color;
        _activeDayColor = transform.Find("2ndDaySlot/TextDayCount").GetComponent<Text>().color;

        _disabledCountColor = transform.Find("3rdDaySlot/TextReward").GetComponent<Text>().color;
        _activeCountColor = transform.Find("2ndDaySlot/TextReward").GetComponent<Text>().color;

        _disabledImageColor = transform.Find("3rdDaySlot/IconReward1").GetComponent<Image>().color;
        _activeImageColor = transform.Find("2ndDaySlot/IconReward1").GetComponent<Image>().color;

        _timerHeader = transform.Find("TextWaitReward").gameObject;
        _timerText = transform.Find("TextTimer").gameObject;
        _rewardHeader = transform.Find("TextReward").gameObject;
        _rewardIcon = transform.Find("Reward/Image").gameObject;
        _rewardText = transform.Find("Reward/Text").gameObject;
        _closeButton = transform.Find("CloseButton").gameObject;
        _takeRewardButton = transform.Find("GreenButton").gameObject;
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);

        RedrawDays();
    }

    public void RedrawDays()
    {
        for (int i = 0; i < 5; i++)
        {
            DailyRewardConfiguration reward = GameConfiguration.GetDailyReward(i + 1);
            // Days past the fifth stay on the fifth slot. For example, CurrentDailyDay 6 marks
            // slot 5 as current, labels it day 7 and gives the fifth reward.
            if (i == GameState.Instance.CurrentDailyDay || (i == 4 && GameState.Instance.CurrentDailyDay >= 4))
            {
                DrawSlot(_slots[i], SLOT_TYPE_CURRENT);
                _currentReward = reward;
                _currentSlot = _slots[i];
                _rewardIcon.GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(reward.item_id).iconName];
                _rewardText.GetComponent<Text>().text = reward.item_count.ToString();
                if (i == 4)
                {
                    _slots[i].transform.Find("TextDayCount").GetComponent<Text>().text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("daily_bonus_number_of_day"), GameState.Instance.CurrentDailyDay + 1);
                }
            }
            else if (i < GameState.Instance.CurrentDailyDay)
            {
                DrawSlot(_slots[i], SLOT_TYPE_TAKEN);
            }
            else
            {
                if (i == 4)
                {
                    // A fifth slot that is not current is relabeled "5", undoing any larger day
                    // number from an earlier redraw.
                    _slots[i].transform.Find("TextDayCount").GetComponent<Text>().text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("daily_bonus_number_of_day"), 5);
                }
                DrawSlot(_slots[i], SLOT_TYPE_DISABLED);
            }
            _slots[i].transform.Find("TextReward").GetComponent<Text>().text = reward.item_count.ToString();
            if (i == 4)
            {
                // The fifth slot's count is always hidden, while its reward is still shown in the
                // large reward area.
                _slots[i].transform.Find("TextReward").gameObject.SetActive(false);
            }
        }
        _rewardHeader.gameObject.SetActive(true);
        _rewardIcon.gameObject.SetActive(true);
        _rewardText.gameObject.SetActive(true);
        _timerHeader.SetActive(false);
        _timerText.SetActive(false);
        // Hiding the close button marks the reward as not yet taken, so closing the window will
        // take it automatically.
        _closeButton.gameObject.SetActive(false);
        _takeRewardButton.gameObject.SetActive(true);

        LayoutRebuilder.ForceRebuildLayoutImmediate(_rewardIcon.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rewardText.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rewardIcon.transform.parent as RectTransform);
    }

    private void DrawSlot(GameObject slot, int slotType)
    {
        switch (slotType)
        {
            case SLOT_TYPE_CURRENT:
                slot.GetComponent<Image>().enabled = true;
                slot.transform.Find("IconReward1").GetComponent<Image>().color = _activeImageColor;
                slot.transform.Find("TextReward").GetComponent<Text>().color = _activeCountColor;
                slot.transform.Find("TextReward").GetComponent<Outline>().enabled = true;
                slot.transform.Find("TextDayCount").GetComponent<Text>().color = _activeDayColor;
                slot.transform.Find("TextDayCount").GetComponent<Outline>().enabled = true;
                slot.transform.Find("CheckMark").gameObject.SetActive(false);
                slot.transform.Find("TextToday").gameObject.SetActive(true);
                break;
            case SLOT_TYPE_TAKEN:
                slot.GetComponent<Image>().enabled = true;
                slot.transform.Find("IconReward1").GetComponent<Image>().color = _activeImageColor;
                slot.transform.Find("TextReward").GetComponent<Text>().color = _activeCountColor;
                slot.transform.Find("TextReward").GetComponent<Outline>().enabled = true;
                slot.transform.Find("TextDayCount").GetComponent<Text>().color = _activeDayColor;
                slot.transform.Find("TextDayCount").GetComponent<Outline>().enabled = true;
                slot.transform.Find("CheckMark").gameObject.SetActive(true);
                slot.transform.Find("TextToday").gameObject.SetActive(false);
                break;
            case SLOT_TYPE_DISABLED:
                slot.GetComponent<Image>().enabled = false;
                slot.transform.Find("IconReward1").GetComponent<Image>().color = _disabledImageColor;
                slot.transform.Find("TextReward").GetComponent<Text>().color = _disabledCountColor;
                slot.transform.Find("TextReward").GetComponent<Outline>().enabled = false;
                slot.transform.Find("TextDayCount").GetComponent<Text>().color = _disabledDayColor;
                slot.transform.Find("TextDayCount").GetComponent<Outline>().enabled = false;
                slot.transform.Find("CheckMark").gameObject.SetActive(false);
                slot.transform.Find("TextToday").gameObject.SetActive(false);
                break;
        }
    }

    public void TakeDailyBonus()
    {
        GameState.Instance.AddItems(new List<DailyRewardConfiguration>() { _currentReward }, "Daily", 0, false);
        FlyingIcon.AnimateIcons(new List<DailyRewardConfiguration>() { _currentReward }, _rewardIcon.transform);
        // The day is advanced before the next time is set, so the following redraw treats this
        // slot as taken.
        GameState.Instance.CurrentDailyDay++;
        GameState.Instance.NextDailyBonusAt = GetNextDailyBonusTime();
        _currentSlot.transform.Find("CheckMark").gameObject.SetActive(true);
        // The same CountdownTimer counts down to NextDailyBonusAt, and its text is filled now so
        // no stale value shows for a frame.
        _timerText.GetComponent<CountdownTimer>().finalTime = GameState.Instance.NextDailyBonusAt;
        _timerText.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(GameState.Instance.NextDailyBonusAt - Helpers.GetCurrentTime());
        _timerHeader.SetActive(true);
        _timerText.SetActive(true);
        _rewardHeader.SetActive(false);
        _rewardIcon.SetActive(false);
        _rewardText.SetActive(false);
        _takeRewardButton.SetActive(false);
        _closeButton.SetActive(true);
    }

    public override void closeWindow(bool immediately = false)
    {
        if (!immediately && !CanBeClosed)
        {
            return;
        }
        // auto take reward if user hasn't done it
        if (_closeButton.activeSelf == false)
        {
            TakeDailyBonus();
        }
        base.closeWindow(immediately);
        // What waited for the bonus, such as the tutorials, goes on once it closes.
        if (callback != null)
        {
            // The callback is cleared before it runs, so it fires once even if closing is
            // triggered again.
            Action waiting = callback;
            callback = null;
            waiting();
        }
    }

    /// <summary>
    /// Calling this can reset the streak as a side effect, so it changes state as well as reporting
    /// it. It is false at a friend's farm and until the given tutorial quest is done.
    /// </summary>
    public static bool CanTakeDailyBonus()
    {
        if (!GameManager.instance.atFriendsFarm && GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_19"))
        {
            int currentTime = Helpers.GetCurrentTime();
            // For example, with NextDailyBonusAt T, checking at T + 90000 (more than 86400 seconds
            // later) resets the day to 0, while checking at T + 3600 keeps the streak.
            if (currentTime >= GameState.Instance.NextDailyBonusAt + 60 * 60 * 24) // restarts the streak if previous day wasn't taken
            {
                GameState.Instance.CurrentDailyDay = 0;
            }
            return currentTime >= GameState.Instance.NextDailyBonusAt;
        }
        return false;
    }

    /// <summary>
    /// Returns the next 4:00 local time as a Unix time. At 02:30 this is 04:00 the same day; at
    /// 10:00 it is 04:00 the next day.
    /// </summary>
    public static int GetNextDailyBonusTime()
    {
        DateTime localTime = DateTime.Now.ToLocalTime();
        if (localTime.Hour < 4)
        {
            return Helpers.LocalTimeToUnixTime(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0));
        }
        else
        {
            var tomorrow = DateTime.Now.AddDays(1);
            return Helpers.LocalTimeToUnixTime(new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 4, 0, 0));
        }
    }
}
