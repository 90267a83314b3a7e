/*
 * Drives a planting bed through empty, growing and ready states, which are held in a UserSeed
 * record. Clicking an empty bed either opens a seed panel or, when the click comes from a swipe
 * carrying a seed id, buys and plants that seed. Clicking a ready bed harvests it on a swipe of
 * type "pl_c_i" and opens the harvest panel on a direct click. Clicking a growing bed offers a
 * speed-up. Each frame, updateState picks a sprite key from the elapsed growth time and swaps the
 * sprite, notifying the tutorial, only when the key changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BedBuilding : Building {
    public UserSeed seed;
    public SpriteRenderer seedSprite;

    /// <summary>
    /// Suffixes appended to a seed item's image name to form the icon key for each growth third and
    /// for the ready crop.
    /// </summary>
    public const string STATE_ONE = "_1", STATE_TWO = "_2", STATE_THREE = "_3", STATE_FINISH = "_4";

    /// <summary>
    /// Last sprite key applied, so the sprite swap and the tutorial call run only when the key
    /// changes rather than on every frame.
    /// </summary>
    private string _prevImage;

    public override void Start () {
		base.Start ();

        updateState();
	}

    public override void Update () {
        base.Update();
        updateState();
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
        base.OnClick(fromSwype, swypeType, swypeItemId);

		if (!HasSeed) {
            GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.PlantBed, userBuilding.id);

            if (!fromSwype) {
                int userLevel = GameState.Instance.getUserLevel(-1, false);

                // если левел хоть одного семени вблизи, добавить в/в список
                List<SeedConfiguration> list = new List<SeedConfiguration>();
                List<SeedConfiguration> sorted = GameConfiguration.seedConfiguration.list.OrderBy(seedConfiguration => seedConfiguration.user_level).ToList();

                // Builds the panel list from all seeds at or below the user level plus the first
                // seed above it in sorted order. For user level 3 and seeds at levels 1, 3, 5 and
                // 7, the list is 1, 3, 5. The flag is set after the first higher seed, so a second
                // seed at the same higher level is skipped.
                bool nextToCurrentFound = false;
                foreach (var seedConfiguration in sorted) {
                    if(seedConfiguration.user_level > userLevel) {
                        if(nextToCurrentFound) continue;
                    }

                    list.Add(seedConfiguration);

                    if (seedConfiguration.user_level > userLevel) {
                        nextToCurrentFound = true;
                    }
                }
                
                list = list.OrderBy(seedConfiguration => seedConfiguration.user_level).ToList();

                PulseThisBuilding();
                // The panel's selection callback plants nothing; it only hides the panels.
                GameManager.instance.GUI.ShowBottomPanel<SeedConfiguration>(this, list, delegate(object seedConfigurationObject) {
                    GameManager.instance.GUI.HideAllPanels();
                });
            }

            else if(swypeType != "pl_c_i") {
                // A swipe of any type other than "pl_c_i" on an empty bed counts as planting, with
                // swypeItemId used as the seed id.
                SeedConfiguration seedConfiguration = GameConfiguration.seedConfiguration.dict[swypeItemId];
                // The cost icons and startGrow run only inside TryToBuy's success callback, while
                // the put sound plays after the call whatever its outcome.
                GameState.Instance.TryToBuy(GameConfiguration.GetSeedCost(seedConfiguration.id), "Bed", seedConfiguration.id.ToString(), delegate {
                    DecreasingIcon.AnimateIcons<SeedCostConfiguration>(GameConfiguration.GetSeedCost(seedConfiguration.id), this.transform);
                    startGrow(seedConfiguration.id);
                }, true, false);

                SoundPlayer.instance.PlayPutSound();
            }
		} else if (IsReady) {
            GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetCrop, userBuilding.id);

            if (fromSwype && swypeType == "pl_c_i") {
		        getCrop();

                SoundPlayer.instance.PlayHarvestSound();
            } 
            
            else if(!fromSwype) {
                PulseThisBuilding();
                GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, "pl_c_i", delegate {
                    GameManager.instance.GUI.HideAllPanels();
                });
            }
		} else if(!fromSwype) {
            // A direct click on a growing bed opens the speed-up panel. Swipes that match no
            // branch, such as "pl_c_i" on an empty bed, do nothing.
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }
        // The tutorial engine is processed after every click, including clicks that did nothing.
        GameManager.instance.TutorialEngine.Process();
	}

	void updateState()
	{
        string targetImage;
        // An empty bed matches neither branch, so its sprite is left as it is; getCrop clears the
        // sprite itself.
        if (IsGrowing) {
            targetImage = getGrowingImageName();

            if (_prevImage != targetImage) {
                _prevImage = targetImage;

                seedSprite.sprite = GameManager.instance.icons[getGrowingImageName()];
                GameManager.instance.TutorialEngine.Process();
            }

        } else if (IsReady) {
            // The ready crop uses the item image plus STATE_FINISH. _prevImage stores the full
            // key, so the switch from the last growing stage is detected.
            targetImage = GameConfiguration.GetSeed(seed.seedId).getSeedItem().image;
            if (_prevImage != targetImage + STATE_FINISH) {
                _prevImage = targetImage + STATE_FINISH;
                seedSprite.sprite = GameManager.instance.icons[targetImage + STATE_FINISH];
                GameManager.instance.TutorialEngine.Process();
            }
        }
    }

    /// <summary>
    /// Splits growth into thirds of finishTime minus startTime, measured by elapsed time since
    /// startTime. For a duration of 90, elapsed 0–29 gives _1, 30–59 gives _2, and 60 or more gives
    /// _3.
    /// </summary>
    string getGrowingImageName()
    {
        String imageName = GameConfiguration.GetSeed(seed.seedId).getSeedItem().image;
        float duration = seed.finishTime - seed.startTime;
        float timePassed = Helpers.GetCurrentTime() - seed.startTime;
        if (timePassed < duration / 3.0)
        {
            return imageName + STATE_ONE;
        } 
        else 
        {
            if (timePassed >= duration / 3.0 && timePassed < duration * 2 / 3.0)
            {
                return imageName + STATE_TWO;
            } else 
            {
                return imageName + STATE_THREE;
            }
        }
    }

    /// <summary>
    /// Stops this bed's pulse, creates a UserSeed starting now, stores it in GameState and keeps it
    /// as the current seed. The sprite follows on the next updateState.
    /// </summary>
    public void startGrow(int seedId) {
        StopPulsingThis();
        SeedConfiguration seedConfiguration = GameConfiguration.GetSeed(seedId);
        UserSeed seed = new UserSeed(userBuilding.id, seedConfiguration, Helpers.GetCurrentTime ());
        GameState.Instance.seedsHolder.add(seed);
        this.seed = seed;
    }

    public void getCrop()
    {
        // Collects the seed's configured rewards. Only in the success callback are the seed record
        // deleted, the field and sprite cleared, and the state refreshed.
        List<SeedRewardConfiguration> rewards = GameConfiguration.GetSeedReward(seed.seedId);
        GameState.Instance.TryToCollect(rewards, "Bed", 0, delegate {
            StopPulsingThis();
            FlyingIcon.AnimateIcons(rewards, transform);
            GameState.Instance.seedsHolder.delete(seed);
            seed = null;
            seedSprite.sprite = null;
            updateState();
        }, true, false);
    }

    public override void updateBuilding(bool onCreate = false) {
        base.updateBuilding();
        // Reloads the seed from GameState by building id on every call, not only on creation.
        seed = GameState.Instance.getUserSeed(userBuilding.id);
    }

    /// <summary>
    /// A seed whose id is 0 counts as no seed, the same as null.
    /// </summary>
    public bool HasSeed { get { return seed != null && seed.id != 0; } }
    public bool IsGrowing { get { return HasSeed && !seed.IsReady; } }
    public bool IsReady { get { return HasSeed && seed.IsReady; } }
}
