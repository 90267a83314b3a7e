/*
 * Decides whether an advert chest should fly, and flies it along a looping path. CheckConditions
 * is the static entry point. It returns early on a friend's farm or below level 12, and resets the
 * chest when no video source is ready. Otherwise it flies the chest only while today's count is
 * under the cap of the best-matching ads condition. AnimateFly and SetToStartPosition share
 * IsFlying and the tween on this transform, so a reset stops the loop before the chest is moved
 * back.
 */
using ChartboostSDK;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdsChest : Building
{
    public const int ADS_LEVEL = 12;
    public List<GameObject> Waypoints;

    public bool IsFlying;
    public float FirstFlyTime = 20;
    public float CycleFlyTime = 20;

    private Vector3 _startPosition;

    private void Awake()
    {
        base.Awake();
        // Captured once, so SetToStartPosition can return the chest to its placed spot after any
        // number of laps.
        _startPosition = transform.localPosition;
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        GameManager.instance.GUI.showWindow("VideoAD");
    }

    public void AnimateFly(float time)
    {
        if (IsFlying)
        {
            return;
        }
        IsFlying = true;
        // Each waypoint may sit under a different parent, so its position goes to world space and
        // then into this chest's parent space, which is the space DOLocalPath moves in.
        Vector3[] wps = new Vector3[Waypoints.Count];
        
        for (int i = 0; i < Waypoints.Count; i++)
        {
            wps[i] = transform.parent.InverseTransformPoint(Waypoints[i].transform.parent.TransformPoint(Waypoints[i].transform.localPosition));
        }

        // At the end of a lap the flag is cleared first, so the recursive call gets past the
        // guard. Later laps use CycleFlyTime, and the loop repeats until the tween is killed.
        transform.DOLocalPath(wps, time, PathType.CatmullRom, PathMode.TopDown2D, 100).SetEase(Ease.Linear).OnComplete(() =>
        {
            IsFlying = false;
            AnimateFly(CycleFlyTime);
        });
    }

    public void SetToStartPosition()
    {
        // DOTween.Kill does not complete the tween by default, so OnComplete never runs and the
        // loop does not restart.
        DOTween.Kill(transform);
        transform.localPosition = _startPosition;
        IsFlying = false;
    }

    public static void CheckConditions()
    {
        if (GameManager.instance.atFriendsFarm)
        {
            return;
        }

        int playerLevel = GameState.Instance.getUserLevel();

        if (playerLevel < ADS_LEVEL)
        {
            return;
        }

        if (GameManager.instance.FyberVideo == null && !Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo")) && !Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            GameManager.instance.GUI.AdsChest.GetComponent<AdsChest>().SetToStartPosition();
            return;
        }

        List<AdsConditionsConfiguration> list = GameConfiguration.adsConditions.list
            .Where(condition =>
                (condition.payer == -1 || (condition.payer == 1 && GameState.Instance.PaySum > 0) ||
                 (condition.payer == 0 && GameState.Instance.PaySum == 0)) &&
                (condition.ltv == -1 || (condition.ltv > 0 && GameState.Instance.PaySum >= condition.ltv)) &&
                (condition.diamonds == -1 || GameState.Instance.getItemCount(ItemConfiguration.ITEM_DIAMONDS) >= condition.diamonds) &&
                (!string.IsNullOrEmpty(condition.country) ? condition.country.Equals(Application.systemLanguage.ToString()) : true)
            )
            .OrderByDescending(condition => condition.id).ToList();

        Debug.Log("Ads conditions " + list.Count);

        // list[0] is the matching condition with the highest id, and its daily_count caps the
        // flights. For example, AdsDailyCount 5 against a daily_count of 5 resets the chest
        // instead of flying it.
        if (list.Count > 0 && GameState.Instance.AdsDailyCount < list[0].daily_count)
        {
            Debug.Log("Ads FLYING!!!");
            GameManager.instance.GUI.AdsChest.GetComponent<AdsChest>().AnimateFly(GameManager.instance.GUI.AdsChest.GetComponent<AdsChest>().FirstFlyTime);
        }
        else
        {
            GameManager.instance.GUI.AdsChest.GetComponent<AdsChest>().SetToStartPosition();
        }
    }
}
