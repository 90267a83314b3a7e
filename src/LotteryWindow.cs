/*
 * Runs the lottery screen. Paying tickets opens the curtains over nine chests, tapping a chest
 * pays out the prize, and the other eight rewards are then revealed. The reward list lives in
 * GameState.Instance.LotteryChests with the prize at index 0. LotteryPayed records a round that
 * was paid but has no chest chosen yet, so reopening the window restores that state. The buttons
 * lead through OpenCurtains, OpenChest, TakeReward and PlayAgain, and then back to OpenCurtains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LotteryWindow : Window
{
    GameObject _curtains, _ticketsCount, _playAgainButton, _openButton, _tapCatcher;
    /// <summary>
    /// The nine chest objects, indexed 0..8 from LotteryChest1..9; this index is not the index into
    /// LotteryChests.
    /// </summary>
    private List<GameObject> _chests = new List<GameObject>();

    /// <summary>
    /// Blocks further chest clicks after the first pick until PrepareChests clears it again.
    /// </summary>
    bool _chestOpened = false;
    /// <summary>
    /// Holds the picked chest so that TakeReward can animate it.
    /// </summary>
    int _selectedChest = -1;

    void Awake()
    {
        _curtains = transform.Find("Back/Curtains").gameObject;
        _ticketsCount = transform.Find("Header/LotteryTicketsCounter/Text").gameObject;
        // Child names are numbered from 1, so LotteryChest1 ends up at index 0.
        for (int i = 1; i <= 9; i++)
            _chests.Add(transform.Find("Back/Chests/LotteryChest" + i).gameObject);
        _playAgainButton = transform.Find("Back/PlayAgainButton").gameObject;
        _openButton = transform.Find("Back/PlayButton").gameObject;
        _tapCatcher = transform.Find("TapCatcher").gameObject;
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);

        _openButton.transform.Find("Count").GetComponent<Text>().text = LotteryBuilding.SPIN_PRICE.ToString();
        _ticketsCount.GetComponent<Text>().text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();

        _tapCatcher.SetActive(false);
        PrepareChests();
        // For a paid round with no chest chosen yet, jump the curtain clip to its last frame so
        // the curtains already look open, and hide both buttons.
        if (GameState.Instance.LotteryPayed)
        {
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 1f);
            _curtains.GetComponent<Animator>().speed = 1f;
            _playAgainButton.SetActive(false);
            _openButton.SetActive(false);
        }
        else
        {
            // Otherwise freeze the curtain clip at its first frame (speed 0), so the curtains stay
            // closed until OpenCurtains plays the clip.
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 0f);
            _curtains.GetComponent<Animator>().speed = 0;
            _playAgainButton.SetActive(false);
            _openButton.SetActive(true);
        }
    }

    public void OpenCurtains()
    {
        List<ItemWithCount> basketItems = new List<ItemWithCount>();
        basketItems.Add(new ItemWithCount { item_id = ItemConfiguration.ITEM_TICKET, item_count = LotteryBuilding.SPIN_PRICE });

        // The rewards are generated before PrepareChests and the curtain animation. Storing them
        // together with LotteryPayed in GameState lets Init restore the open curtains if the
        // window is reopened.
        GameState.Instance.TryToBuy(basketItems, "Lottery", "0", () =>
        {
            _ticketsCount.GetComponent<Text>().text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();

            _playAgainButton.SetActive(false);
            _openButton.SetActive(false);
            GameState.Instance.LotteryChests = LotteryGenerator.GeneraterateLotteryChests();

            GameState.Instance.LotteryPayed = true;

            PrepareChests();
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 0f);
            _curtains.GetComponent<Animator>().speed = 1f;
        }, true, false);
    }

    /// <summary>
    /// Puts every chest back at the first frame of its opening clip. The tiny speed lets that frame
    /// apply, and the coroutine then sets all nine speeds to 0 at the end of the frame.
    /// </summary>
    public void PrepareChests()
    {
        for (int i = 0; i < 9; i++) // i < 9 - chests count
        {
            _chests[i].GetComponent<Animator>().Play("LotteryChest_open", -1, 0f);
            _chests[i].GetComponent<Animator>().speed = 0.01f;
            StartCoroutine("stopChestsAnimation");

            _chests[i].transform.Find("SkeletonGraphic (Lottery_chest)").GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.SetAnimation(0, "chest_idle", true);
            _chests[i].transform.Find("Shining").gameObject.SetActive(false);
            // Clears the reward icons that earlier rounds left under each chest's Icon holder.
            Helpers.RemoveAllInactiveChildren(_chests[i].transform.Find("Icon").gameObject);

            // Listeners are removed first so that repeated calls do not stack handlers. index
            // copies i because a lambda that captures the for-loop variable would see its final
            // value, 9.
            _chests[i].GetComponent<Button>().onClick.RemoveAllListeners();
            int index = i;
            _chests[i].GetComponent<Button>().onClick.AddListener(() => OpenChest(index));
        }
        _chestOpened = false;
    }

    IEnumerator stopChestsAnimation()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < 9; i++)
        {
            _chests[i].GetComponent<Animator>().speed = 0;
        }
    }

    public void PlayAgain()
    {
        // Closes the curtains and brings back the pay button; resetting the chests and making new
        // rewards wait for OpenCurtains.
        _playAgainButton.SetActive(false);
        _openButton.SetActive(true);
        _curtains.GetComponent<Animator>().Play("CurtainsClose", -1, 0f);
        _curtains.GetComponent<Animator>().speed = 1f;
    }

    /// <summary>
    /// Whichever chest is tapped, entry 0, the prize, is added to the inventory and shown in it.
    /// </summary>
    public void OpenChest(int chestIndex)
    {
        if (_chestOpened)
            return;
        _selectedChest = chestIndex;
        // Clearing LotteryPayed here makes a reopened window show closed curtains.
        GameState.Instance.LotteryPayed = false;
        _chestOpened = true;
        _tapCatcher.SetActive(true);
        GameState.Instance.AddItems(                                                    // Add reward to iventory
            new List<ItemWithCount>() { GameState.Instance.LotteryChests[0] }, 
            "Lottery", 0, false);
        AnimateChestsOpening(0, _chests[chestIndex], true);
        _ticketsCount.GetComponent<Text>().text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();
    }

    /// <summary>
    /// chestIndex indexes LotteryChests, not _chests. The player's chest restarts its Animator clip
    /// and shows the premium icon variant. The other chests only run the Spine open animation and
    /// show the usual variant, so their Animator stays frozen by PrepareChests.
    /// </summary>
    public void AnimateChestsOpening(int chestIndex, GameObject chest, bool openedByUser = false)
    {
        if (openedByUser)
        {
            chest.GetComponent<Animator>().Play("LotteryChest_open", -1, 0f);
            chest.GetComponent<Animator>().speed = 1f;
        }
        chest.transform.Find("SkeletonGraphic (Lottery_chest)").GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.SetAnimation(0, "chest_open", false);
        GameObject icon = (GameObject)Instantiate(Resources.Load("AnimNewIcon"));
        if (openedByUser)
        {
            icon.transform.Find("AnimItemUsual").gameObject.SetActive(false);
            icon.transform.Find("AnimItemPremium").gameObject.SetActive(true);
            icon.transform.Find("AnimItemPremium/AnimItem").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(GameState.Instance.LotteryChests[chestIndex].item_id).iconName];
            icon.transform.Find("AnimItemPremium/AnimItem/TextCount").GetComponent<Text>().text = "×" + GameState.Instance.LotteryChests[chestIndex].item_count;
        }
        else
        {
            icon.transform.Find("AnimItemUsual").gameObject.SetActive(true);
            icon.transform.Find("AnimItemUsual").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(GameState.Instance.LotteryChests[chestIndex].item_id).iconName];
            icon.transform.Find("AnimItemUsual/TextCount").GetComponent<Text>().text = "×" + GameState.Instance.LotteryChests[chestIndex].item_count;
            icon.transform.Find("AnimItemPremium").gameObject.SetActive(false);
        }
        // Passing false keeps the icon's own local layout under the chest's Icon holder instead of
        // its world position.
        icon.transform.SetParent(chest.transform.Find("Icon"), false);
    }

    public void TakeReward()
    {
        _tapCatcher.SetActive(false);
        // Flies the prize that OpenChest already added, then clears the chest's icon and plays its
        // disappear clip.
        FlyingIcon.AnimateIcons(new List<ItemWithCount>() { GameState.Instance.LotteryChests[0] }, _chests[_selectedChest].transform);
        Helpers.RemoveAllInactiveChildren(_chests[_selectedChest].transform.Find("Icon").gameObject);
        _chests[_selectedChest].GetComponent<Animator>().Play("LotteryChest_disappear", -1, 0f);
        _chests[_selectedChest].GetComponent<Animator>().speed = 1f;
        // tmpArrayIndex walks LotteryChests entries 1..8 while i skips the picked chest. With
        // chest 4 picked, chests 0-3 show entries 1-4 and chests 5-8 show entries 5-8.
        int tmpArrayIndex = 1;
        for (int i = 0; i < 9; i++)
        {
            if (i == _selectedChest) continue;
            AnimateChestsOpening(tmpArrayIndex, _chests[i]);
            tmpArrayIndex++;
        }
        _playAgainButton.SetActive(true);
    }
}
