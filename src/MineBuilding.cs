/*
 * A mine building that is shown as an old version until the user reaches MINE_LEVEL. Below that
 * level a touch opens a teaser window; at or above it, the touch gets the base handling and a
 * click opens the "Mine" window with this building. UpdateState swaps the two cached child
 * objects, and its Spine idle loop shows whether stored mine rewards are waiting. Awake must cache
 * both children before UpdateState runs.
 */
using UnityEngine;

public class MineBuilding : Building
{
    /// <summary>
    /// User level that unlocks the mine: a level-14 user gets the teaser, a level-15 user gets the
    /// normal touch handling.
    /// </summary>
    public const int MINE_LEVEL = 15;
    private GameObject _mineOld;
    private GameObject _mine;

    void Awake()
    {
        _mineOld = transform.Find("ScaleObject/MineOld").gameObject;
        _mine = transform.Find("ScaleObject/Mine").gameObject;
    }
    override public void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        GameManager.instance.GUI.showWindow("Mine", this, () => { });
    }

    override public void ProcessTouch(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
	    // The tutorial checks run before the level check, so a blocked tutorial also suppresses
	    // the teaser and its analytics event.
	    if (GameManager.instance.TutorialEngine.EverythingIsBlocked) return;
	    if (!GameManager.instance.TutorialEngine.CanClick(gameObject)) return;
        
        int level = GameState.Instance.getUserLevel();
        if (level >= MINE_LEVEL)
        {
            base.ProcessTouch(fromSwype, swypeType, swypeItemId);
            return;
        }

        GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_MINE, () => { });
        if (userBuilding != null)
            AnalyticsProcessor.TrackBuildingClick(userBuilding.building_id);
    }
    
    override public void UpdateState()
    {
        base.UpdateState();
        
        int level = GameState.Instance.getUserLevel();
        // At or above the level but not yet Finalized, neither branch runs, so the visuals stay as
        // they were.
        if (level >= MINE_LEVEL && userBuilding.Finalized)
        {
            _mineOld.SetActive(false);
            _mine.SetActive(true);
            // Resetting the pose and clearing tracks makes the chosen idle loop start from the
            // setup pose, not from a leftover animation.
            _mine.GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.SetToSetupPose();
            _mine.GetComponent<Spine.Unity.SkeletonAnimation>().state.ClearTracks();
            if (GameState.Instance.mineRewardHolder.list.Count > 0) 
                _mine.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "Idle_full", true);
            else
                _mine.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "Idle_empty", true);

        }
        else if (level < MINE_LEVEL)
        {
            _mineOld.SetActive(true);
            _mine.SetActive(false);
        }
    }
}
