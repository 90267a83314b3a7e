/*
 * Builds the nine rewards for one lottery round. It first rolls which of five reward kinds will be
 * the prize, then makes two diamond rewards, one coin reward, three materials and three products
 * drawn from the player's own order items. Exactly one reward of the rolled kind is held back as
 * the prize, and every other reward goes into a list. That list of eight is shuffled and the prize
 * is inserted at index 0, so the result always has the prize first. Reads the player's level,
 * extension count and inventory through GameState.Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LotteryGenerator
{
    /// <summary>
    /// Reward kinds that can be rolled for the prize; each value matches one of the numbered reward
    /// blocks below, in the same order.
    /// </summary>
    private const int CHEST_CONTENT_GEMS = 1;
    private const int CHEST_CONTENT_MORE_GEMS = 2;
    private const int CHEST_CONTENT_MONEY = 3;
    private const int CHEST_CONTENT_MATERIAL = 4;
    private const int CHEST_CONTENT_PRODUCTS = 5;

    public static List<ItemWithCount> GeneraterateLotteryChests()
    {
        List<ItemWithCount> chests = new List<ItemWithCount>();
        ItemWithCount specialReward = null;

        int currentLVL = GameState.Instance.getUserLevel();

        // Define going chest rewards
        int goingChestType;
        // Integer Range excludes its top, so rand is 0..99 and the thresholds give 0-9 gems (10%),
        // 10-14 more gems (5%), 15-24 coins (10%), 25-59 material (35%) and 60-99 products (40%).
        int rand = UnityEngine.Random.Range(0, 100);

        if (rand < 10)
            goingChestType = CHEST_CONTENT_GEMS;
        else if (rand < 15)
            goingChestType = CHEST_CONTENT_MORE_GEMS;
        else if (rand < 25)
            goingChestType = CHEST_CONTENT_MONEY;
        else if (rand < 60)
            goingChestType = CHEST_CONTENT_MATERIAL;
        else
            goingChestType = CHEST_CONTENT_PRODUCTS;

        Debug.Log("Lottery selected chest type: " + goingChestType);

        // 1. Gems reward
        ItemWithCount chest_1 = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_DIAMONDS,
            item_count = UnityEngine.Random.Range(2, 5)
        };
        // Range(2, 5) yields 2 to 4 diamonds; when gems were rolled this reward becomes the prize
        // instead of a filler.
        if (goingChestType == CHEST_CONTENT_GEMS)
            specialReward = chest_1;
        else
            chests.Add(chest_1);

        // 2. More gems reward
        ItemWithCount chest_2 = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_DIAMONDS,
            item_count = UnityEngine.Random.Range(0, 100) >= 15 ? UnityEngine.Random.Range(16, 20) : UnityEngine.Random.Range(8, 10)
        };
        // The count is 16..19 when the inner roll lands on 15..99 (85%), otherwise 8..9; the same
        // prize-or-filler choice follows.
        if (goingChestType == CHEST_CONTENT_MORE_GEMS)
            specialReward = chest_2;
        else
            chests.Add(chest_2);

        // 3. Coins reward
        // Coins count = Daily soft reward at day 4 * [2...4]
        ItemWithCount chest_3 = new ItemWithCount
        {
            item_id = ItemConfiguration.ITEM_MONEY,
            item_count = UnityEngine.Random.Range(GameConfiguration.GetDailyReward(4).item_count * 2, GameConfiguration.GetDailyReward(4).item_count * 4)
        };
        // The upper bound is exclusive, so a day-4 daily reward of 100 coins gives 200..399 here.
        if (goingChestType == CHEST_CONTENT_MONEY)
            specialReward = chest_3;
        else
            chests.Add(chest_3);

        // 4. Player's materials reward
        List<int> availableMaterials = new List<int>{
                ItemConfiguration.ITEM_BRICK,
                ItemConfiguration.ITEM_ROOF_TILES,
                ItemConfiguration.ITEM_BOLT,
                ItemConfiguration.ITEM_ANGLE_IRON,
                ItemConfiguration.ITEM_NAILS,
                ItemConfiguration.ITEM_PAINT
            };

        // Tool materials join the pool only once the player owns at least as many extensions as
        // the boat generator's threshold.
        int extensionCnt = GameState.Instance.extensionsHolder.list.Count;
        if (extensionCnt >= BoatsGenerator.ExtensionsCountWithoutTools)
        {
            availableMaterials.AddRange(new List<int>
                {
                    ItemConfiguration.ITEM_GLOVES,
                    ItemConfiguration.ITEM_SEKATEORS,
                    ItemConfiguration.ITEM_GOGGLE
                });
        }

        // From level 15 on, seven more entries (ingots and mining items) join the pool.
        if (currentLVL >= 15)
        {
            availableMaterials.AddRange(new List<int>
                {
                    ItemConfiguration.ITEM_IRON_INGOT,
                    ItemConfiguration.ITEM_BRONZE_INGOT,
                    ItemConfiguration.ITEM_SILVER_INGOT,
                    ItemConfiguration.ITEM_GOLD_INGOT,
                    ItemConfiguration.ITEM_MINE_PICK,
                    ItemConfiguration.ITEM_MINE_SQUIB,
                    ItemConfiguration.ITEM_MINE_DYNAMITE
                });
        }

        // Draws three materials, removing each pick from the pool so it cannot come up again. Only
        // the first draw can become the prize, because specialReward is no longer null after it.
        // Mine picks come in 3..5, everything else as a single item.
        for (int i = 0; i < 3; i++)
        {
            int itemId = availableMaterials[UnityEngine.Random.Range(0, availableMaterials.Count)];

            availableMaterials.Remove(itemId);

            ItemWithCount lotteryItem = new ItemWithCount
            {
                item_id = itemId,
                item_count = itemId != ItemConfiguration.ITEM_MINE_PICK ? 1 : UnityEngine.Random.Range(3, 6)
            };
            if (goingChestType == CHEST_CONTENT_MATERIAL && specialReward == null)
                specialReward = lotteryItem;
            else
                chests.Add(lotteryItem);
        }

        // 5. Player's items reward
        List<GeneratorItem> items = GeneratorItem.PrepareFittableItems(GeneratorItem.PURPOSE_ORDERS);

        // Sets the weight of each candidate for the product draw; plants and trees get 0 so they
        // are never weighted in.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE)
                items[i].weight = 0;
            else
            {
                // Demand is what orders (or boats) need minus copies ready to pick and copies in
                // inventory. Example: orders_exp 8 gives a base of 3; a surplus of 2 (expected -2)
                // gives 3/4 = 0.75; a shortage of 3 gives 3*6 = 18, and 2 uncovered boats then
                // doubles it to 36. Zero demand leaves the base weight.
                int expectedOrdersCount = items[i].currentOrdersCountWithItem - items[i].readyToPickCount - GameState.Instance.getItemCount(items[i].itemConfiguration.id);
                int expectedBoatsCount = items[i].currentBoatsCountWithItem - items[i].readyToPickCount - GameState.Instance.getItemCount(items[i].itemConfiguration.id);

                items[i].weight = Mathf.Log(items[i].itemConfiguration.orders_exp, 2);

                if (expectedOrdersCount < 0)
                {
                    items[i].weight = items[i].weight / (-expectedOrdersCount * 2);
                }
                if (expectedOrdersCount > 0)
                {
                    items[i].weight = items[i].weight * (expectedOrdersCount * 2);
                }

                if (expectedBoatsCount > 0)
                {
                    items[i].weight = items[i].weight * expectedBoatsCount;
                }
            }
        }

        for (int i = 0; i < 3; i++)
        {
            // Falls back to a uniform pick from the remaining items when the weighted pick returns
            // null; removing the pick keeps the three products different.
            GeneratorItem item = Helpers.GetRandomByWeight(items) ?? items[UnityEngine.Random.Range(0, items.Count)];
            items.Remove(item);

            int expectedOrdersCount = item.currentOrdersCountWithItem - item.readyToPickCount - GameState.Instance.getItemCount(item.itemConfiguration.id);
            int expectedBoatsCount = item.currentBoatsCountWithItem - item.readyToPickCount - GameState.Instance.getItemCount(item.itemConfiguration.id);

            // Takes the larger of the order and boat shortfalls and clamps it to 1..8.
            int averageOrdersCount = Mathf.Min(8, Mathf.Max(1, Mathf.Max(expectedOrdersCount, expectedBoatsCount)));

            // The float Range includes both ends and the result is rounded up, so a demand of 5
            // gives 4.0..7.5, that is 4 to 8 items, and a demand of 1 gives 1 or 2.
            ItemWithCount itemFromPlayer = new ItemWithCount
            {
                item_id = item.itemConfiguration.id,
                item_count = Mathf.CeilToInt(UnityEngine.Random.Range(averageOrdersCount * 0.8f, averageOrdersCount * 1.5f))
            };
            if (goingChestType == CHEST_CONTENT_PRODUCTS && specialReward == null)
                specialReward = itemFromPlayer;
            else
                chests.Add(itemFromPlayer);
        }
        // Only the eight fillers are shuffled. The prize goes in at index 0 afterwards, which the
        // window relies on when it pays out entry 0 for whichever chest is tapped.
        Helpers.Shuffle(chests);
        chests.Insert(0, specialReward);
        return chests;
    }
}
