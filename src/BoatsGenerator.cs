/*
 * Creates the boats kept in the shared game state, along with their cost and reward lists.
 * CheckBoats fills the boat list up to the bought count. For each new boat it uses a configured
 * fixed cost for the next boat number if one exists; otherwise it builds a random cost from
 * weighted draws over fittable items. Each boat then goes into the lowest free slot.
 * GenerateBoatReward works the same way: it uses a configured fixed reward, or builds a random one
 * sized by the boat's cost entries from building, extension, warehouse and mine state.
 * LastGeneratedBoatId, LastBoatCost and BoatsWithoutExtensionMaterials live in GameState.Instance
 * and carry over between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BoatsGenerator {
    /// <summary>
    /// Random boat shapes. Each shape fixes the sequence of box types and entries per pick in
    /// GenerateRandomBoat, so the cost entry count is 3 for the triple, 4 for both quad shapes and
    /// 5 for both quint shapes.
    /// </summary>
    private const int BoatTypeTriple = 1;
    private const int BoatTypeQuadT1 = 2;
    private const int BoatTypeQuadT2 = 3;
    private const int BoatTypeQintT1 = 4;
    private const int BoatTypeQintT2 = 5;

    /// <summary>
    /// Box difficulty for one pick. It selects which set of item restriction levels applies, and
    /// for plants and trees it sets the seed coefficient.
    /// </summary>
    private const int BoxTypeEasy = 1;
    private const int BoxTypeMedium = 2;
    private const int BoxTypeHard = 3;

    /// <summary>
    /// Also used as the largest slot count a random boat can get, and as the extension count from
    /// which gloves, sekateors and goggles may appear in rewards.
    /// </summary>
    public const int ExtensionsCountWithoutTools = 5;

    public BoatsGenerator() {
    }

    /// <summary>
    /// Each loop pass adds exactly one boat, since both branches end in InsertBoatWithCost, so the
    /// loop stops once the list holds BoughtBoats boats. If the list already holds that many or
    /// more, nothing happens.
    /// </summary>
    public static void CheckBoats() {
        while (GameState.Instance.boatsHolder.list.Count < GameState.Instance.BoughtBoats) {
            // Fixed costs are keyed by the number the next boat will get, which is one above the
            // last generated id.
            var boatHardCostConfigurations = GameConfiguration.boatHardCostConfiguration.list.Where(boatCost => boatCost.boat_count == GameState.Instance.LastGeneratedBoatId + 1).ToList();
            if (boatHardCostConfigurations.Count > 0) {
                var newBoatCost = new List<UserBoatCost>();
                for (var i = 0; i < boatHardCostConfigurations.Count; i ++) {
                    newBoatCost.Add(new UserBoatCost {
                        item_id = boatHardCostConfigurations[i].item_id,
                        need_item_count = boatHardCostConfigurations[i].item_count
                    });
                }
                    
                InsertBoatWithCost(newBoatCost);
            } else {
                GenerateRandomBoat();
            }
            
            // Must run after the insert, because InsertBoatWithCost reads LastGeneratedBoatId + 1
            // as the new boat's number.
            GameState.Instance.LastGeneratedBoatId ++;
        }
    }

    private static void InsertBoatWithCost(List<UserBoatCost> boatCost) {
        // GetFreeBoat returns a 1-based slot, and the stored index is 0-based.
        var newBoat = new UserBoat {
            cost = boatCost,
            index = GetFreeBoat() - 1,
            boat_number = GameState.Instance.LastGeneratedBoatId + 1,
            was_help = 0,
        };
                    
        GameState.Instance.boatsHolder.add(newBoat);
        // Remembered so that the next random boat gives low weight to the items used here.
        GameState.Instance.LastBoatCost = newBoat.cost;
    }

    private static void GenerateRandomBoat() {
        var userLevel = GameState.Instance.getUserLevel();
        // Holds a 1/0 flag per cost-entry count (3, 4, 5), telling whether an unfinished boat of
        // that size exists.
        var boatsBySlots = GetBoatsCountBySlots();

        int boatsSlotCount;
        // Unity's integer Random.Range excludes its upper bound. With no unfinished five-entry
        // boat, Range(3, 6) gives 3 to 5; otherwise Range(3, 5) gives only 3 or 4.
        if (boatsBySlots[ExtensionsCountWithoutTools] <= 0) {
            boatsSlotCount = UnityEngine.Random.Range(3, ExtensionsCountWithoutTools + 1);
        } else {
            boatsSlotCount = UnityEngine.Random.Range(3, ExtensionsCountWithoutTools);
        }

        int boatType;
        if (boatsSlotCount == 3) {
            boatType = BoatTypeTriple;
        } else if (boatsSlotCount == 4) {
            // Range(0, 100) gives 0 to 99, so each of the two four-entry shapes has a 50% chance.
            boatType = UnityEngine.Random.Range(0, 100) >= 50 ? BoatTypeQuadT2 : BoatTypeQuadT1;
        } else {
            boatType = UnityEngine.Random.Range(0, 100) >= 50 ? BoatTypeQintT2 : BoatTypeQintT1;
        }
        
        //Выбираем все доступные итемы
        var tempItems = GeneratorItem.PrepareFittableItems(GeneratorItem.PURPOSE_BOATS);
        //добавляем к ним веса. несколько раз одинаковые, несколько раз разные итемы(или совсем разные)
        var boxesCountWithSeeds = GetBoxesCountWithSeeds();
        // Experience budget for the whole boat. It shrinks after each pick, and items whose
        // orders_exp is above three quarters of what remains are excluded. For example,
        // order_need_xp 300 gives 100, so items over 75 are excluded.
        var orderExpWeight = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / 3f;
        // Experience target per pick, with a floor of 5. For example, order_need_xp 300 on a
        // four-slot boat gives 300 / 4 / 3 = 25.
        var boatExp = UnityEngine.Mathf.Max(LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / boatsSlotCount / 3f, 5f);

        // Distinct item ids from the previous boat's cost.
        var duplicateItems = new List<int>();
        foreach (var userBoatCost in GameState.Instance.LastBoatCost) {
            if (!duplicateItems.Contains(userBoatCost.item_id)) {
                duplicateItems.Add(userBoatCost.item_id);
            }
        }

        var newBoatCost = new List<UserBoatCost>();
        // Gets one id per cost entry, so its Count is the number of entries filled so far.
        // Repeated ids mark items already used in this boat.
        var currentBoatItems = new List<int>();
        // Counts plant or tree picks in this boat. It halves those items' weights for each pick
        // already made.
        var seedPicksCount = 0;
        // Each pick adds itemCount entries of one item. The shape sequences add up exactly to
        // boatsSlotCount: triple 1+2, quad T1 2+2, quad T2 1+3, quint T1 3+2, quint T2 1+2+2.
        while (currentBoatItems.Count < boatsSlotCount) {
            int boxType, itemCount;
            // The first pick of a shape can use a different box and entry count from later picks,
            // so the branch tests how many entries are already filled.
            if (boatType == BoatTypeTriple) {
                if (currentBoatItems.Count == 0) {
                    boxType = BoxTypeHard;
                    itemCount = 1;
                } else {
                    boxType = BoxTypeMedium;
                    itemCount = 2;
                }
            } else if (boatType == BoatTypeQuadT1) {
                boxType = BoxTypeMedium;
                itemCount = 2;
            } else if (boatType == BoatTypeQuadT2) {
                if (currentBoatItems.Count == 0) {
                    boxType = BoxTypeHard;
                    itemCount = 1;
                } else {
                    boxType = BoxTypeEasy;
                    itemCount = 3;
                }
            } else if (boatType == BoatTypeQintT1) {
                if (currentBoatItems.Count == 0) {
                    boxType = BoxTypeEasy;
                    itemCount = 3;
                } else {
                    boxType = BoxTypeMedium;
                    itemCount = 2;
                }
            } else { //boatType == BoatTypeQintT2
                if (currentBoatItems.Count == 0) {
                    boxType = BoxTypeHard;
                    itemCount = 1;
                } else if (currentBoatItems.Count == 1) {
                    boxType = BoxTypeMedium;
                    itemCount = 2;
                } else {
                    boxType = BoxTypeEasy;
                    itemCount = 2;
                }
            }

            //расставляем для итемов веса, если другие боксы имеют такой итем, но есть сидсы/ схем доступа в зависимости от уровня,
            for (var j = 0; j < tempItems.Count; j++) {
                //1. Увеличиваем/уменьшаем вес в зависимости от количества посаженных в их ящике растений
                var restriction = false;
                // A nonzero restriction level that the player has not reached excludes the item
                // for this box type. A zero level means no limit.
                if (boxType == BoxTypeEasy) {
                    if (tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_1 != 0 &&
                        userLevel < tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_1) {
                        restriction = true;
                    } else if (tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_2 != 0 &&
                               userLevel < tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_2) {
                        restriction = true;
                    } else if (tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_3 != 0 &&
                        userLevel < tempItems[j].itemConfiguration.item_boat_box_easy_restriction_level_3) {
                        restriction = true;
                    }
                } else if (boxType == BoxTypeMedium) {
                    if (tempItems[j].itemConfiguration.item_boat_box_medium_restriction_level_1 != 0 &&
                        userLevel < tempItems[j].itemConfiguration.item_boat_box_medium_restriction_level_1) {
                        restriction = true;
                    } else if (tempItems[j].itemConfiguration.item_boat_box_medium_restriction_level_2 != 0 &&
                               userLevel < tempItems[j].itemConfiguration.item_boat_box_medium_restriction_level_2) {
                        restriction = true;
                    }
                } else {
                    if (tempItems[j].itemConfiguration.item_boat_box_hard_restriction_level_1 != 0 &&
                        userLevel < tempItems[j].itemConfiguration.item_boat_box_hard_restriction_level_1) {
                        restriction = true;
                    } else if (tempItems[j].itemConfiguration.item_boat_box_hard_restriction_level_2 != 0 &&
                               userLevel < tempItems[j].itemConfiguration.item_boat_box_hard_restriction_level_2) {
                        restriction = true;
                    }
                    // Hard boxes also have allow levels. If the player is below a nonzero allow
                    // level, any restriction set just above is cleared again.
                    if (tempItems[j].itemConfiguration.item_boat_box_hard_allow_level_1 != 0 &&
                        userLevel < tempItems[j].itemConfiguration.item_boat_box_hard_allow_level_1) {
                        restriction = false;
                    } else if (tempItems[j].itemConfiguration.item_boat_box_hard_allow_level_2 != 0 &&
                               userLevel < tempItems[j].itemConfiguration.item_boat_box_hard_allow_level_2) {
                        restriction = false;
                    }
                }

                // The same as orders_exp > 0.75 × remaining budget. It applies whatever the box
                // type is.
                if (tempItems[j].itemConfiguration.orders_exp*2f > orderExpWeight*1.5f) {
                    restriction = true;
                }

                // Weight 0 takes the item out of the draw. Every other item gets a base weight of
                // 0.01 if already in this boat, 0.1 if in the previous boat, and 1 otherwise.
                if (restriction) {
                    tempItems[j].weight = 0;
                } else {
                    if (currentBoatItems.Contains(tempItems[j].itemConfiguration.id)) {
                        tempItems[j].weight = 0.01f;
                    } else if (duplicateItems.Contains(tempItems[j].itemConfiguration.id)) {
                        tempItems[j].weight = 0.1f;
                    } else {
                        tempItems[j].weight = 1;
                    }

                    // Items already present in other boats are damped by ten times that count. For
                    // example, a count of 2 turns weight 1 into 0.05.
                    if (tempItems[j].currentBoatsCountWithItem > 0) {
                        tempItems[j].weight /= tempItems[j].currentBoatsCountWithItem*10;
                    }

                    // For plants and trees the weight is multiplied by 0.85 for each seed entry in
                    // unfinished boats, and by 0.5 for each seed pick already in this boat. For
                    // example, 2 seed entries and 1 pick give 0.7225 × 0.5 ≈ 0.36.
                    if (tempItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                        tempItems[j].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE) {
                        //2. Увеличиваем/уменьшаем вес в зависимости от количества посаженных семечек
                        tempItems[j].weight *= UnityEngine.Mathf.Pow(0.85f, boxesCountWithSeeds)*UnityEngine.Mathf.Pow(0.5f, seedPicksCount);
                    }
                }
            }
                           
            //выбираем 1 итем используя вес
            var userBoatCost = Helpers.GetRandomByWeight(tempItems) ?? tempItems[UnityEngine.Random.Range(0, tempItems.Count)];

            //5. вычисляем количесвто итема в зависимости от орденов, которые он дает и васа
            var count = Math.Max(1, Math.Min(5, UnityEngine.Mathf.RoundToInt(boatExp / userBoatCost.itemConfiguration.orders_exp)));

            // The chosen item comes from the weighted draw; if that yields null, an item is picked
            // uniformly from all the items. Its count is boatExp / orders_exp rounded and clamped
            // to 1..5. For example, 25 / 8 = 3.125 gives 3. Plants and trees then get a further
            // cap below.
            if (userBoatCost.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
                userBoatCost.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE) {
                // Raising boatExp affects only the later picks of this boat, so items picked after
                // a seed item get larger counts.
                boatExp *= 2.5f;
                // 0.75 for medium and hard boxes, 0.5 for easy ones, multiplied by 0.8 for each
                // seed entry in unfinished boats.
                var coefficient = (boxType != BoxTypeEasy ? 0.75f : 0.5f) * UnityEngine.Mathf.Pow(0.8f, boxesCountWithSeeds);
                // Level 5 gives 0, which makes the factor 0.5. Level 15 gives 2, which makes the
                // factor 1.5.
                var level = (userLevel - 5) / 5f;
                var x = (0.5f + 0.5f * level) * userBoatCost.itemConfiguration.seed_f * coefficient;
                // Caps the count at a share of the player's bed count. For example, level 15,
                // seed_f 1, a medium box, no seed entries and 6 beds give x = 1.125, and 1.125 × 6
                // = 6.75 rounds to 7, so the earlier count stays. This result can be 0 or lower;
                // the Max(1, …) below lifts the stored amount.
                count = UnityEngine.Mathf.Min(UnityEngine.Mathf.RoundToInt(x * GameConfiguration.levels.dict[userLevel].max_beds), count);
                seedPicksCount++;
            } else if (userBoatCost.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL) {
                // Animal products are capped at 3.
                count = Math.Min(3, count);
            } else if (userBoatCost.itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY && userBoatCost.itemConfiguration.item_boat_hard_count > 0) {
                // A factory item with a configured hard count always uses that count, ignoring the
                // experience target.
                count = userBoatCost.itemConfiguration.item_boat_hard_count;
            }

            // Every entry from one pick shares the same item and amount.
            for (var j = 0; j < itemCount; j++) {
                newBoatCost.Add(new UserBoatCost {
                    item_id = userBoatCost.itemConfiguration.id,
                    need_item_count = UnityEngine.Mathf.Max(1, count),
                });

                currentBoatItems.Add(userBoatCost.itemConfiguration.id);
            }

            // Uses the count before the Max(1, …) lift, so the budget can drop by less than the
            // amounts actually stored.
            orderExpWeight -= count*userBoatCost.itemConfiguration.orders_exp;
        }

        // The cost list now holds exactly boatsSlotCount entries.
        InsertBoatWithCost(newBoatCost);
    }

    /// <summary>
    /// Builds a random reward whose size depends on the boat's number of cost entries. Building
    /// materials come first, then filler, then, with room left, storage materials and extension
    /// tools, then filler up to the box count, then possibly mining tools.
    /// </summary>
    private static List<UserBoatReward> GenerateRandomBoatReward(int costBoxesCount) {
        // The reward never has fewer entries than costBoxesCount. Mine tools can add more.
        var newBoatReward = new List<UserBoatReward>();
        var userLevel = GameState.Instance.getUserLevel();

        var currentBuildFinalizeItems = GetCurrentBuildingsFinalizeItems();
        var notBuildFinalizeItems = GetNotBuiltBuildingsFinalizeItems();
        var currentExtensionFinalizeItems = GetCurrentExtensionFinalizeItems(true);
        var emptyExtensionFinalizeItems = GetCurrentExtensionFinalizeItems();
        // Range's upper bound is exclusive: 2 or 3 products from level 25 on, otherwise 1 or 2.
        var maxProductsCount = userLevel >= 25 ? UnityEngine.Random.Range(2, 4) : UnityEngine.Random.Range(1, 3);

        // Both lists of building materials are handed out round-robin. Each pass gives one unit of
        // every material still short, so the limits are checked only between passes, and one pass
        // can add up to three entries.
        var anyItemFinalized = currentBuildFinalizeItems.Count > 0;
        while (anyItemFinalized && newBoatReward.Count < maxProductsCount && newBoatReward.Count < costBoxesCount) {
            anyItemFinalized = false;
            // Keys are copied to a list so that the dictionary values can be decremented while
            // looping.
            foreach (var key in currentBuildFinalizeItems.Keys.ToList()) {
                if (currentBuildFinalizeItems[key] > 0) {
                    anyItemFinalized = true;
                    newBoatReward.Add(new UserBoatReward {
                        item_id = key,
                        item_count = 1
                    });

                    currentBuildFinalizeItems[key] --;
                }
            }
        }

        // Second source: materials for the first level of building groups that have no unfinished
        // building yet.
        anyItemFinalized = notBuildFinalizeItems.Count > 0;
        while (anyItemFinalized && newBoatReward.Count < maxProductsCount && newBoatReward.Count < costBoxesCount) {
            anyItemFinalized = false;
            foreach (var key in notBuildFinalizeItems.Keys.ToList()) {

                if (notBuildFinalizeItems[key] > 0) {
                    anyItemFinalized = true;
                    newBoatReward.Add(new UserBoatReward {
                        item_id = key,
                        item_count = 1
                    });

                    notBuildFinalizeItems[key] --;
                }
            }
        }

        // Filler bricks, roof tiles or bolts make up the product quota if the shortfall lists ran
        // dry.
        while (newBoatReward.Count < maxProductsCount && newBoatReward.Count < costBoxesCount) {
            newBoatReward.Add(new UserBoatReward {
                item_id = new List<int> {ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT}[UnityEngine.Random.Range(0, 3)],
                item_count = 1
            });
        }

        var extensionsCount = GameState.Instance.extensionsHolder.list.Count;
        // Storage materials and tools are considered only when at least two free reward slots are
        // left.
        if (costBoxesCount - newBoatReward.Count > 1) {
            // Reads the first warehouse building from the game state, so a warehouse must exist
            // when this branch runs.
            var storageLevel = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].configuration.level - 1;
            // At base warehouse level, the first storage material the player owns none of is
            // given. If they own all three, nothing is added here.
            if (storageLevel == 0) {
                if (GameState.Instance.getItemCount(ItemConfiguration.ITEM_ANGLE_IRON) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_ANGLE_IRON,
                        item_count = 1
                    });
                } else if (GameState.Instance.getItemCount(ItemConfiguration.ITEM_NAILS) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_NAILS,
                        item_count = 1
                    });
                } else if (GameState.Instance.getItemCount(ItemConfiguration.ITEM_PAINT) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_PAINT,
                        item_count = 1
                    });
                }
            } else if (NeedsWarehouseUpgradeItems()) {
                // At higher warehouse levels, NeedsWarehouseUpgradeItems decides randomly whether
                // a random storage material is added.
                newBoatReward.Add(new UserBoatReward {
                    item_id = new List<int> { ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            }

            if (costBoxesCount - newBoatReward.Count > 0) {
                // Counts boats that reach this tool step. Every branch that adds a tool resets it,
                // so it only keeps growing while no tool is given.
                GameState.Instance.BoatsWithoutExtensionMaterials ++;
                // With enough extensions, a missing tool comes first, checked in the order gloves,
                // sekateors, goggles.
                if (extensionsCount >= ExtensionsCountWithoutTools && GameState.Instance.getItemCount(ItemConfiguration.ITEM_GLOVES) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_GLOVES,
                        item_count = 1
                    });

                    GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                } else if (extensionsCount >= ExtensionsCountWithoutTools && GameState.Instance.getItemCount(ItemConfiguration.ITEM_SEKATEORS) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_SEKATEORS,
                        item_count = 1
                    });

                    GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                } else if (extensionsCount >= ExtensionsCountWithoutTools && GameState.Instance.getItemCount(ItemConfiguration.ITEM_GOGGLE) == 0) {
                    newBoatReward.Add(new UserBoatReward {
                        item_id = ItemConfiguration.ITEM_GOGGLE,
                        item_count = 1
                    });

                    GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                } else if (extensionsCount >= ExtensionsCountWithoutTools) {
                    // Percentage threshold for giving a tool. The roll passes when Range(0, 100) ≤
                    // value, so 50 means 51%. More than 5 boats without tools gives 100, which
                    // always passes. The other values follow the glove need for the next extension
                    // and the combined remaining shortfall.
                    var randomValue = 50;
                    if (GameState.Instance.BoatsWithoutExtensionMaterials > 5) {
                        randomValue = 100;
                    } else if (emptyExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] > 5 && currentExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] + currentExtensionFinalizeItems[ItemConfiguration.ITEM_SEKATEORS] + currentExtensionFinalizeItems[ItemConfiguration.ITEM_GOGGLE] < 3) {
                        randomValue = 40;
                    } else if (emptyExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] > 5) {
                        randomValue = 75;
                    } else if (emptyExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] > 2) {
                        randomValue = 65;
                    }

                    if (UnityEngine.Random.Range(0, 100) <= randomValue) {
                        // Gloves are given when more than one is still needed, or when exactly one
                        // is needed and a second roll passes (71%).
                        if (currentExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] == 1 && UnityEngine.Random.Range(0, 100) <= 70|| currentExtensionFinalizeItems[ItemConfiguration.ITEM_GLOVES] > 1) {
                            newBoatReward.Add(new UserBoatReward {
                                item_id = ItemConfiguration.ITEM_GLOVES,
                                item_count = 1
                            });

                            GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                        } else if (UnityEngine.Random.Range(0, 100) <= 90 && (currentExtensionFinalizeItems[ItemConfiguration.ITEM_SEKATEORS] == 1 && UnityEngine.Random.Range(0, 100) <= 70|| currentExtensionFinalizeItems[ItemConfiguration.ITEM_SEKATEORS] > 1)) {
                            newBoatReward.Add(new UserBoatReward {
                                item_id = ItemConfiguration.ITEM_SEKATEORS,
                                item_count = 1
                            });

                            GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                        } else if (UnityEngine.Random.Range(0, 100) <= 80 && (currentExtensionFinalizeItems[ItemConfiguration.ITEM_GOGGLE] == 1 && UnityEngine.Random.Range(0, 100) <= 70|| currentExtensionFinalizeItems[ItemConfiguration.ITEM_GOGGLE] > 1)) {
                            newBoatReward.Add(new UserBoatReward {
                                item_id = ItemConfiguration.ITEM_GOGGLE,
                                item_count = 1
                            });

                            GameState.Instance.BoatsWithoutExtensionMaterials = 0;
                        }
                    }
                }
            }
        }

        // Fills every remaining slot. Each pass draws 0 to 14: 0 to 8 gives a building material, 9
        // to 11 a storage material, and 12 to 14 a tool. With fewer than five extensions a tool
        // draw adds nothing and the loop draws again.
        while (newBoatReward.Count < costBoxesCount) {
            var randomValue = UnityEngine.Random.Range(0, 15);
            if (randomValue < 9) {
                newBoatReward.Add(new UserBoatReward {
                    item_id = new List<int> {ItemConfiguration.ITEM_BRICK, ItemConfiguration.ITEM_ROOF_TILES, ItemConfiguration.ITEM_BOLT}[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            } else if (randomValue < 12) {
                newBoatReward.Add(new UserBoatReward {
                    item_id = new List<int> { ItemConfiguration.ITEM_ANGLE_IRON, ItemConfiguration.ITEM_NAILS, ItemConfiguration.ITEM_PAINT }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });
            } else if (extensionsCount >= ExtensionsCountWithoutTools) {
                newBoatReward.Add(new UserBoatReward {
                    item_id = new List<int> { ItemConfiguration.ITEM_GLOVES, ItemConfiguration.ITEM_SEKATEORS, ItemConfiguration.ITEM_GOGGLE }[UnityEngine.Random.Range(0, 3)],
                    item_count = 1
                });

                GameState.Instance.BoatsWithoutExtensionMaterials = 0;
            }
        }

        // Mine tools are added only to boats with fewer than five cost entries, and only when the
        // first mine building is finalized.
        if (costBoxesCount < 5 && GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE).Count > 0 && GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0].Finalized) {
            var toolsCount = GameState.Instance.getItemCount(ItemConfiguration.ITEM_MINE_PICK)
                    +GameState.Instance.getItemCount(ItemConfiguration.ITEM_MINE_SQUIB)
                    +GameState.Instance.getItemCount(ItemConfiguration.ITEM_MINE_DYNAMITE);

            // The initial 100 is always replaced. Chances are 31%, 51%, 71% or 81%, falling as the
            // player's stock of pick, squib and dynamite grows.
            var randomValue = 100;
            if (toolsCount > 25) {
                randomValue = 30;
            } else if (toolsCount > 15) {
                randomValue = 50;
            } else if (toolsCount > 8) {
                randomValue = 70;
            } else {
                randomValue = 80;
            }

            if (UnityEngine.Random.Range(0, 100) <= randomValue) {
                AddMineTools(newBoatReward);
            }
        }

        return newBoatReward;
    }

    /// <summary>
    /// Appends mine tools that always total 10 units. Squibs come with a 26% chance (2–3) and
    /// dynamite with a 16% chance (1–2). Picks make up the rest; for example, 3 squibs and 2
    /// dynamite leave 5 picks.
    /// </summary>
    static public void AddMineTools(List<UserBoatReward> newBoatReward) {
        var squibCount = 0;
        if (UnityEngine.Random.Range(0, 100) <= 25) {
            squibCount = UnityEngine.Random.Range(2, 4); 
            newBoatReward.Add(new UserBoatReward {
                item_id = ItemConfiguration.ITEM_MINE_SQUIB,
                item_count = squibCount
            });
        }

        var dynamiteCount = 0;
        if (UnityEngine.Random.Range(0, 100) <= 15) {
            dynamiteCount = UnityEngine.Random.Range(1, 3); 
            newBoatReward.Add(new UserBoatReward {
                item_id = ItemConfiguration.ITEM_MINE_DYNAMITE,
                item_count = dynamiteCount
            });
        }

        newBoatReward.Add(new UserBoatReward {
            item_id = ItemConfiguration.ITEM_MINE_PICK,
            item_count = 10 - squibCount - dynamiteCount
        });
    }

    /// <summary>
    /// Gives, for bricks, roof tiles and bolts, how many more units the player needs to finalize
    /// the unlocked factory and animal buildings that are not yet finalized.
    /// </summary>
    static public Dictionary<int, int> GetCurrentBuildingsFinalizeItems() {
        Dictionary<int, int> dict = new Dictionary<int, int>() {
            {ItemConfiguration.ITEM_BRICK, 0},
            {ItemConfiguration.ITEM_ROOF_TILES, 0},
            {ItemConfiguration.ITEM_BOLT, 0}
        };

        var userLevel = GameState.Instance.getUserLevel();
        var buildings = GameState.Instance.buildingsHolder.list.Where(userBuilding => (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) && userBuilding.configuration.user_level <= userLevel && !userBuilding.Finalized).ToList();
        
        foreach (var building in buildings) {
            var configurations = GameConfiguration.GetBuildingFinalizeCost(building.building_id);
            foreach (var configuration in configurations) {
                if (dict.ContainsKey(configuration.item_id)) {
                    // The owned amount is subtracted separately for each building, not once
                    // overall. Each building's shortfall is floored at 0, and materials outside
                    // the three keys are ignored.
                    dict[configuration.item_id] += UnityEngine.Mathf.Max(0, configuration.item_count - GameState.Instance.getItemCount(configuration.item_id));
                }
            }
        }

        // The pairs are sorted by shortfall, smallest first, and the dictionary is rebuilt from
        // that order.
        var sortedPairs = dict.ToList();
        sortedPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
        dict = sortedPairs.ToDictionary(pair => pair.Key, pair => pair.Value);

        return dict;
    }

    /// <summary>
    /// Same shortfall table, but computed over the level-1 factory and animal configurations of
    /// groups that have no unfinished, unlocked user building.
    /// </summary>
    static public Dictionary<int, int> GetNotBuiltBuildingsFinalizeItems() {
        Dictionary<int, int> dict = new Dictionary<int, int>() {
            {ItemConfiguration.ITEM_BRICK, 0},
            {ItemConfiguration.ITEM_ROOF_TILES, 0},
            {ItemConfiguration.ITEM_BOLT, 0}
        };

        var userLevel = GameState.Instance.getUserLevel();
        // Group types of the player's unlocked factory and animal buildings that are not
        // finalized; these groups are excluded below.
        var notFinalizedBuildingGroupTypes = GameState.Instance.buildingsHolder.list.Where(userBuilding => (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) && userBuilding.configuration.user_level <= userLevel && !userBuilding.Finalized).Select(userBuilding => userBuilding.configuration.group_type).ToList();
        // Has no user level check on these configurations, so groups the player has not unlocked
        // are counted too.
        var buildings = GameConfiguration.buildings.list.Where(buildingConfiguration => (buildingConfiguration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || buildingConfiguration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) && buildingConfiguration.level == 1 && !notFinalizedBuildingGroupTypes.Contains(buildingConfiguration.group_type)).ToList();
        
        foreach (var building in buildings) {
            var configurations = GameConfiguration.GetBuildingFinalizeCost(building.id);
            foreach (var configuration in configurations) {
                if (dict.ContainsKey(configuration.item_id)) {
                    dict[configuration.item_id] += UnityEngine.Mathf.Max(0, configuration.item_count - GameState.Instance.getItemCount(configuration.item_id));
                }
            }
        }

        var sortedPairs = dict.ToList();
        sortedPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
        dict = sortedPairs.ToDictionary(pair => pair.Key, pair => pair.Value);
        return dict;
    }

    /// <summary>
    /// Gives the glove, sekateor and goggle cost of the next extension. With minusWarehouseCount
    /// the owned amounts are subtracted, each floored at 0; without it the gross cost is returned.
    /// </summary>
    static public Dictionary<int, int> GetCurrentExtensionFinalizeItems(bool minusWarehouseCount = false) {
        Dictionary<int, int> dict = new Dictionary<int, int>() {
            {ItemConfiguration.ITEM_GLOVES, 0},
            {ItemConfiguration.ITEM_SEKATEORS, 0},
            {ItemConfiguration.ITEM_GOGGLE, 0}
        };

        ExtensionConfiguration extension;
        // The next extension's id is the current extension count plus one. If no such
        // configuration exists, all three values stay 0 and nothing is sorted.
        GameConfiguration.extensionConfiguration.dict.TryGetValue(GameState.Instance.extensionsHolder.list.Count + 1, out extension);

        if (extension != null) {
            var configurations = GameConfiguration.GetExtensionCost(GameState.Instance.extensionsHolder.list.Count + 1);
            foreach (var configuration in configurations) {
                if (dict.ContainsKey(configuration.item_id)) {
                    dict[configuration.item_id] += UnityEngine.Mathf.Max(0, configuration.item_count - (minusWarehouseCount ? GameState.Instance.getItemCount(configuration.item_id) : 0));
                }
            }

            var sortedPairs = dict.ToList();
            sortedPairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
            dict = sortedPairs.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        return dict;
    }

    /// <summary>
    /// Returns true when the player has reached a user level that calls for a higher warehouse
    /// level than they have, and a random roll for one of those pending steps passes.
    /// </summary>
    public static bool NeedsWarehouseUpgradeItems() {
        var userLevel = GameState.Instance.getUserLevel();
        var storageLevel = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].configuration.level - 1;
        // The two lists are read pairwise. For example, user level 14 or above with a storage
        // level under 3 makes entry 2 pending.
        var needUserLevels = new List<int> { 7, 10, 14, 18, 22, 25, 28, 31 };
        var needLocationLevels = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8 };
        for (int i = 0; i < needUserLevels.Count; i++) {
            // Every pending step gets its own roll, so the method can return true even when a
            // single roll would fail. At level 15 with storage level 1, two steps are pending.
            if (userLevel >= needUserLevels[i] && storageLevel < needLocationLevels[i]) {
                // Reads the cost of the building configuration whose id is one above the current
                // warehouse's building_id.
                var configurations = GameConfiguration.GetBuildingCost(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id + 1);
                var count = 0;
                foreach (var configuration in configurations) {
                    // Counts the cost items the player does not yet hold enough of.
                    count += GameState.Instance.getItemCount(configuration.item_id) >= configuration.item_count ? 0 : 1;
                }

                // Chance in percent, with a pass when the roll is ≤ the value: 86% when no item or
                // more than three items are missing, 71% for three, 61% for two and 46% for one.
                var chanceToAdd = 85;
                if (count == 3) {
                    chanceToAdd = 70;
                } else if (count == 2) {
                    chanceToAdd = 60;
                } else if (count == 1) {
                    chanceToAdd = 45;
                }

                if (UnityEngine.Random.Range(0, 100) <= chanceToAdd) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the boat's result. A configured fixed reward for this boat number takes precedence over
    /// the random one.
    /// </summary>
    public static void GenerateBoatReward(UserBoat userBoat) {
        var hardRewardConfigurations = GameConfiguration.boatHardRewardConfiguration.list.Where(reward => reward.boat_num == userBoat.boat_number).ToList();
        if (hardRewardConfigurations.Count > 0) {
            userBoat.result = new List<UserBoatReward>();
            for (var i = 0; i < hardRewardConfigurations.Count; i++) {
                userBoat.result.Add(new UserBoatReward {
                    item_id = hardRewardConfigurations[i].item_id,
                    item_count = hardRewardConfigurations[i].item_count
                });
            }
        } else {
            // The random reward's base size equals the number of cost entries, 3 to 5 for random
            // boats.
            userBoat.result = GenerateRandomBoatReward(userBoat.cost.Count);
        }
    }

    /// <summary>
    /// Returns the lowest 1-based slot that has been bought and is not occupied.
    /// </summary>
    public static int GetFreeBoat() {
        var indices = new List<int>{1, 2, 3};
        // Removes slots above the bought count. For example, with 2 bought boats slot 3 is
        // removed, leaving {1, 2}. With 3 or more bought, nothing is removed.
        for (var i = 0; i < 3 - GameState.Instance.BoughtBoats; i++) {
            indices.RemoveAt(indices.IndexOf(3 - i));
        }

        foreach (var userBoat in GameState.Instance.boatsHolder.list) {
            // Stored indices are 0-based, so one is added to match the slot numbers.
            indices.RemoveAt(indices.IndexOf(userBoat.index + 1));
        }

        return indices[0];
    }

    public static Dictionary<int, int> GetBoatsCountBySlots() {
        var dict = new Dictionary<int, int>() { {3, 0}, {4, 0}, {5, 0} };

        foreach (var boat in GameState.Instance.boatsHolder.list) {
            if (boat.finish_time == 0) {
                // Stores a flag, not a count: any unfinished boat with that many cost entries sets
                // the value to 1.
                dict[boat.cost.Count] = 1;
            }
        }

        return dict;
    }

    static int GetBoxesCountWithSeeds() {
        // Counts cost entries across unfinished boats whose item type matches the plant or tree
        // constant. Each entry counts, so a pick that filled two entries adds 2.
        return GameState.Instance.boatsHolder.list.Where(boat => boat.finish_time == 0).Sum(boat => boat.cost.Count(cost => GameConfiguration.GetItem(cost.item_id).item_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || GameConfiguration.GetItem(cost.item_id).item_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE));
    }
}
