/*
 * A window that shows pending mine rewards as up to three carts and offers the mine tools when
 * there are none. Init takes the MineBuilding payload and shows one cart per stored reward that is
 * not diamonds. If nothing is stored, it opens a bottom panel of three tools. Buying a tool calls
 * UseMineTool, brings carts in and refreshes the building. PickCart collects rewards, deletes them
 * from GameState's reward holder and brings the tool panel back once the holder is empty.
 * _disabledCarts tracks which cart indices ignore clicks. A cart's index always equals its
 * reward's index in mineRewardHolder.list.
 */
using System.Collections.Generic;
using Assets.Scripts.Towns_158_204__DragonLine.GameScripts.GUI;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

public class MineWindow : Window
{
    private MineBuilding _mineBuilding;
    private List<ItemConfiguration> _mineTools;
    /// <summary>
    /// Cart i stands for mineRewardHolder.list[i]; the lists are filled in Awake from Cart1..Cart3.
    /// </summary>
    private List<GameObject> _carts = new List<GameObject>();
    private List<int> _disabledCarts = new List<int>();
    void Awake()
    {
        _carts.Add(transform.Find("Cart1").gameObject);
        _carts.Add(transform.Find("Cart2").gameObject);
        _carts.Add(transform.Find("Cart3").gameObject);

        // All three indices start disabled; they are only removed when a matching reward is shown.
        _disabledCarts.Add(0);
        _disabledCarts.Add(1);
        _disabledCarts.Add(2);

        _mineTools = new List<ItemConfiguration>
        {
            GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_PICK),
            GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_SQUIB),
            GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_DYNAMITE)
        };

    }

    public override void Init(object payload, System.Action callback)
    {
        base.Init(payload, callback);
        _mineBuilding = (MineBuilding)payload;
        
        
        // Every cart starts hidden and disabled; one is then re-enabled per stored reward other
        // than item_id 3, as when the tool was used, so at most three rewards are expected.
        _disabledCarts.Clear();
        foreach (var cart in _carts)
        {
            cart.SetActive(false);
        }
        _disabledCarts.Add(0);
        _disabledCarts.Add(1);
        _disabledCarts.Add(2);
        // Because cart index follows list index, a diamond reward at index 1 leaves Cart2 hidden
        // and disabled while Cart1 and Cart3 show.
        for(int i = 0; i < GameState.Instance.mineRewardHolder.list.Count; i++)
        {
            if (GameState.Instance.mineRewardHolder.list[i].item_id == ItemConfiguration.ITEM_DIAMONDS)
            {
                continue;
            }
            _carts[i].SetActive(true);
            // State names are 1-based, so i = 0 plays "Cart1_idle".
            _carts[i].GetComponent< Animator >().Play("Cart" + (i+1)+"_idle");
            _disabledCarts.Remove(i);
        }
        // The tool panel appears only when nothing is waiting; otherwise the carts must be emptied
        // first.
        if(GameState.Instance.mineRewardHolder.list.Count == 0)
            DrawBottomPanel();
    }

    private void DrawBottomPanel()
    {
        GameManager.instance.GUI.ShowBottomPanel(_mineBuilding, _mineTools,
            (itemConfiguration) => TryToUseItem(itemConfiguration as ItemConfiguration));
    }

    private void TryToUseItem(ItemConfiguration itemConfiguration)
    {
        // A tool can't be used while rewards are still pending.
        if (GameState.Instance.mineRewardHolder.list.Count == 0)
        {
            var config = itemConfiguration;
            GameState.Instance.TryToBuy(new List<ItemWithCount>()
                {
                    new ItemWithCount
                    {
                        // Buys one unit of the chosen tool; the cart and panel work happens in the
                        // callback passed to TryToBuy.
                        item_id = config.id,
                        item_count = 1
                    }
                }, "Mine", "0", () =>
                {
                    _disabledCarts.Clear();
                    _disabledCarts.Add(0);
                    _disabledCarts.Add(1);
                    _disabledCarts.Add(2);
                    // The loop below reads the reward list after UseMineTool, so the carts shown
                    // match the rewards that exist after the tool is used.
                    GameState.Instance.UseMineTool(config);
                    for (int i = 0; i < GameState.Instance.mineRewardHolder.list.Count; i++)
                    {
                        if (GameState.Instance.mineRewardHolder.list[i].item_id == ItemConfiguration.ITEM_DIAMONDS)
                        {
                            continue;
                        }
                        _carts[i].SetActive(true);
                        // Arriving carts play "_ArriveFull", not the "_idle" state Init uses for
                        // carts already waiting.
                        _carts[i].GetComponent<Animator>().Play("Cart" + (i + 1) + "_ArriveFull");
                        _disabledCarts.Remove(i);
                    }
                    // Refreshes the first placed building of mine type so its idle loop switches
                    // to "Idle_full" when rewards exist.
                    GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0]].GetComponent<MineBuilding>().UpdateState();
                    
                    GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>()
                        .Init(_mineBuilding, _mineTools,
                        (itemConfiguration1) => TryToUseItem(itemConfiguration1 as ItemConfiguration));
                    GameManager.instance.GUI.HideAllPanels();
                });
        }
    }

    public override void closeWindow(bool immediately = false)
    {
        // A normal close is ignored while CanBeClosed is false; an immediate close always goes
        // through.
        if (!immediately && !CanBeClosed)
        {
            return;
        }

        base.closeWindow(immediately);
        GameManager.instance.GUI.HideAllPanels();
    }

    public void PickCart(int cartId)
    {
        // Hidden or already unloaded carts ignore clicks.
        if (_disabledCarts.Contains(cartId))
        {
            return;
        }

        var collectedUserMineRewards = new List<UserMineReward>();
        // A count of 2 means this is the last clickable cart, so the whole list, diamonds
        // included, is collected at once. Otherwise only the first non-diamond reward in the list
        // is taken, whichever cart was clicked. With three carts, the first two picks take one
        // reward each and the third takes the rest.
        if (_disabledCarts.Count == 2)
        {
            collectedUserMineRewards = GameState.Instance.mineRewardHolder.list;
        }
        else
        {
            foreach (var userMineReward in GameState.Instance.mineRewardHolder.list)
            {
                if (userMineReward.item_id != ItemConfiguration.ITEM_DIAMONDS)
                {
                    collectedUserMineRewards.Add(userMineReward);
                    break;
                }
            }
        }
        
        GameState.Instance.TryToCollect(collectedUserMineRewards, "Mine",0, () =>
            {
                FlyingIcon.AnimateIcons(collectedUserMineRewards, _carts[cartId].transform);
                // A multi-reward collect empties the holder by deleting index 0 until nothing is
                // left; a single collect deletes just that reward.
                if (collectedUserMineRewards.Count > 1)
                {
                    while (GameState.Instance.mineRewardHolder.list.Count > 0)
                    {
                        GameState.Instance.mineRewardHolder.delete(GameState.Instance.mineRewardHolder.list[0]);
                    }
                }
                else
                {
                    GameState.Instance.mineRewardHolder.delete(collectedUserMineRewards[0]);
                }
                _carts[cartId].GetComponent<Animator>().Play("Cart" + (cartId + 1) + "_Unload");
                // The unloaded cart is disabled again so it can't be collected twice.
                _disabledCarts.Add(cartId);
                GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0]].GetComponent<MineBuilding>().UpdateState();
                // Once the holder is empty, the tool panel returns for the next use.
                if (GameState.Instance.mineRewardHolder.list.Count == 0)
                {
                    DrawBottomPanel();
                }
            });		
    }
}
