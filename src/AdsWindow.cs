/*
 * Runs the rewarded-video window as three exclusive states: play, prize and no-video. Init and
 * TakeReward call CheckAdsForVideos, which shows the play state only when the player is under the
 * daily cap of the highest-id matching ads condition and a video source is ready. ShowReward rolls
 * a weighted reward from that condition's group and shows it, and TakeReward grants it and counts
 * the view. Closing the window re-runs AdsChest.CheckConditions, so the flying chest follows the
 * new count.
 */
using ChartboostSDK;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AdsWindow : Window
{
    private GameObject _statePlay;
    private GameObject _statePrize;
    private GameObject _stateNoVideo;

    private ItemWithCount _reward;

    private void Awake()
    {
        // The three child names must exist under this window. Find returns null for a missing
        // child, and reading gameObject from it throws.
        _statePlay = transform.Find("StatePlay").gameObject;
        _statePrize = transform.Find("StatePrize").gameObject;
        _stateNoVideo = transform.Find("StateNoVideos").gameObject;
    }

    public override void Init(object payload, System.Action callback)
    {
        base.Init(payload, callback);

        CheckAdsForVideos();
    }

    public void CheckAdsForVideos()
    {
        // payer -1 matches anyone, 1 only players with PaySum above 0, and 0 only players with no
        // payments. ltv -1 matches anyone, otherwise PaySum must reach it. diamonds -1 matches
        // anyone, otherwise the diamond count must reach it. An empty country matches anyone,
        // otherwise it must equal the system language name. The descending id order makes list[0]
        // the governing condition.
        List<AdsConditionsConfiguration> list = GameConfiguration.adsConditions.list
            .Where(condition =>
                (condition.payer == -1 || (condition.payer == 1 && GameState.Instance.PaySum > 0) ||
                 (condition.payer == 0 && GameState.Instance.PaySum == 0)) &&
                (condition.ltv == -1 || (condition.ltv > 0 && GameState.Instance.PaySum >= condition.ltv)) &&
                (condition.diamonds == -1 || GameState.Instance.getItemCount(ItemConfiguration.ITEM_DIAMONDS) >= condition.diamonds) &&
                (!string.IsNullOrEmpty(condition.country) ? condition.country.Equals(Application.systemLanguage.ToString()) : true)
            )
            .OrderByDescending(condition => condition.id).ToList();

        bool canWatch = false;

        if (list.Count > 0 && GameState.Instance.AdsDailyCount < list[0].daily_count)
        {
            canWatch = true;
        }

        if (canWatch && (GameManager.instance.FyberVideo != null || Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo")) || Chartboost.hasRewardedVideo(CBLocation.Default)))
        {
            _statePlay.SetActive(true);
            _statePrize.SetActive(false);
            _stateNoVideo.SetActive(false);
        }
        else
        {
            _statePlay.SetActive(false);
            _statePrize.SetActive(false);
            _stateNoVideo.SetActive(true);
        }
    }

    public void ShowReward()
    {
        List<AdsConditionsConfiguration> list = GameConfiguration.adsConditions.list
            .Where(condition =>
                (condition.payer == -1 || (condition.payer == 1 && GameState.Instance.PaySum > 0) ||
                 (condition.payer == 0 && GameState.Instance.PaySum == 0)) &&
                (condition.ltv == -1 || (condition.ltv > 0 && GameState.Instance.PaySum >= condition.ltv)) &&
                (condition.diamonds == -1 || GameState.Instance.getItemCount(ItemConfiguration.ITEM_DIAMONDS) >= condition.diamonds) &&
                (!string.IsNullOrEmpty(condition.country) ? condition.country.Equals(Application.systemLanguage.ToString()) : true)
            )
            .OrderByDescending(condition => condition.id).ToList();

        // If no condition matches, the reward table falls back to group 1.
        int adsGroup = 1;

        if (list.Count > 0)
        {
            adsGroup = list[0].reward_group;
        }
        List<AdsRewardsConfiguration> rewardsList =  GameConfiguration.adsRewards.list.Where(reward => reward.reward_group == adsGroup).ToList();

        Dictionary<int, float> rewardWeights = new Dictionary<int, float>();
        for (int i = 0; i < rewardsList.Count; i++) //Table with chances
        {
            // Dictionary.Add throws if two rewards in the group share an id.
            rewardWeights.Add(rewardsList[i].id, rewardsList[i].weight);
        }

        int randomId = Helpers.GetRandomByWeight(rewardWeights);
        // The chosen id is looked up again in rewardsList, and the first entry with that id
        // supplies the item and the count.
        _reward = new ItemWithCount()
        {
            item_id = rewardsList.Where(reward => reward.id == randomId).ToList()[0].item_id, // Reward in chest
            item_count = rewardsList.Where(reward => reward.id == randomId).ToList()[0].item_count
        };

        _statePrize.transform.Find("FlyingIcon").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(_reward.item_id).iconName];
        _statePrize.transform.Find("FlyingIcon/Text").GetComponent<Text>().text = "+" + _reward.item_count;

        _statePlay.SetActive(false);
        _statePrize.SetActive(true);
        _stateNoVideo.SetActive(false);
    }

    public void Play()
    {
        // Sources are tried in a fixed order: the Fyber video object, then the CrossPromo
        // Chartboost location, then the default location. If none is ready, nothing happens.
        if (GameManager.instance.FyberVideo != null)
        {
            GameManager.instance.FyberVideo.Start();
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo")))
        {
            Chartboost.showRewardedVideo(CBLocation.locationFromName("CrossPromo"));
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
    }

    public void TakeReward()
    {
        List<ItemWithCount> rewards = new List<ItemWithCount>();
        rewards.Add(_reward);

        // Grants whatever ShowReward last stored in _reward, so ShowReward has to run before this.
        GameState.Instance.AddItems(rewards, "Unknown");
        GameState.Instance.AdsDailyCount++;

        List<ItemWithCount> flyReward = new List<ItemWithCount>();
        flyReward.Add(_reward);
        FlyingIcon.AnimateIcons(flyReward, _statePrize.transform.Find("FlyingIcon"));

        // The count has just risen, so this check can switch straight to the no-video state. For
        // example, a count going from 4 to 5 with daily_count 5 does that.
        CheckAdsForVideos();
    }

    public override void closeWindow(bool immediately = false)
    {
        base.closeWindow(immediately);
        AdsChest.CheckConditions();
    }
}
