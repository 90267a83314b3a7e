/*
 * Shows a hero icon in the HUD. Hero 2 is the typhoon hero, gated by player level. Higher ids come
 * from the first hero item in an unfinished super order. Check chooses the hero from game state
 * and shows or hides the indicator. AnimateEntrance plays a Spine intro at the screen centre and
 * then flies the icon back with DOTween. From then on Update calls UpdateTimer each frame, which
 * switches between the counting and ready animations and refreshes the level text or the item
 * counter. Click acts on the hero id and the current state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SmartLocalization;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SuperHeroIndicator : MonoBehaviour
{
	/// <summary>
	/// The level at which hero 2 becomes ready. It is also put into the level text.
	/// </summary>
	public const int TYPHOON_LEVEL = 6;
	
    private const int STATE_HIDDEN = 0;
    private const int STATE_FLYING = 1;
    private const int STATE_TYPHOON_COUNTING = 2;
    private const int STATE_TYPHOON_READY = 3;
    /// <summary>
    /// Update only refreshes the indicator in the two typhoon states. The hidden and flying states
    /// leave it alone.
    /// </summary>
    private int _currentState = STATE_HIDDEN;
    
    /// <summary>
    /// -1 means there is no hero to show.
    /// </summary>
    private int _heroId = -1;
    private GameObject _innerContainer;
    private GameObject _animation;
    private GameObject _timer;
    private GameObject _items;
    private GameObject _check;
    
    private Vector3 _originalPosition;
    
    private void Awake()
    {
        _innerContainer = transform.Find("Hero").gameObject;
        _animation = transform.Find("Hero/hero_countdown").gameObject;
        _timer = transform.Find("Hero/HeroTimer").gameObject;
        _items = transform.Find("Hero/ItemsCounter").gameObject;
        _check = transform.Find("Hero/Check").gameObject;
    }

    private void Update()
    {
        if (_currentState == STATE_TYPHOON_COUNTING || _currentState == STATE_TYPHOON_READY) 
        {
            UpdateTimer();
        }
    }

    public void Check()
    {
        _heroId = -1;

        // A typhoonTimer of -1 or 1 means there is no typhoon hero; any other value picks hero 2.
        if (GameState.Instance.typhoonTimer != -1 && GameState.Instance.typhoonTimer != 1)
        {
            _heroId = 2;
        }
        else
        {
            List<UserOrder> superOrders = GameState.Instance.ordersHolder.list
                .Where((userOrder) => userOrder.pattern == UserOrder.PATTERN_SUPER && userOrder.finish != -1).ToList();

            if (superOrders.Count > 0)
            {
                // The hero id is the hero item's offset from ITEM_MIN_HERO_ID plus 1, so the first
                // hero item gives 1 and the third gives 3. The order's result must hold a hero
                // item, otherwise [0] throws.
                _heroId = superOrders[0].result
                              .Where((item) => item.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && item.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID).ToList()[0].item_id - ItemConfiguration.ITEM_MIN_HERO_ID + 1;
            }
        }

        // Only a hidden indicator is set up again; one that is already showing keeps its current
        // state.
        if (_currentState == STATE_HIDDEN && _heroId != -1)
        {
            gameObject.SetActive(true);

            // Hero 2 shows the level text and higher heroes show the item counter.
            _timer.SetActive(_heroId == 2);
            _items.SetActive(_heroId > 2);
            _check.SetActive(false);

            _currentState = STATE_FLYING;
            // Moves the state on from flying to counting or ready at once.
            UpdateTimer();
        }
        else if (_heroId == -1)
        {
            gameObject.SetActive(false);
            _currentState = STATE_HIDDEN;
        }
    }
    
    public void AnimateEntrance(int heroId = 2, int animatedItemsBefore = 0)
    {
        _heroId = heroId;
        gameObject.SetActive(true);
        // The inner container stays hidden until the coroutine has placed it at the screen centre.
        _innerContainer.SetActive(false);
        
        StartCoroutine(EntranceAnimation(animatedItemsBefore));
    }

    private IEnumerator EntranceAnimation(int animatedItemsBefore = 0)
    {
        // With no earlier items it waits for the end of the frame. Otherwise it waits one
        // FlyingIcon delay per earlier item, so 3 items wait 3 × ANIMATION_DELAY.
        if (animatedItemsBefore == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSeconds(animatedItemsBefore * FlyingIcon.ANIMATION_DELAY);
        }

        _currentState = STATE_FLYING;
        
        _innerContainer.SetActive(true);
        
        _timer.SetActive(false);
        _items.SetActive(false);
        _check.SetActive(false);

        // Saves the resting spot before the container is moved; FlyToOriginalPosition flies it
        // back there.
        _originalPosition = _innerContainer.transform.localPosition;

        Vector2 anchoredPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, 
            new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), Camera.main, out anchoredPosition);

        _innerContainer.transform.localPosition = anchoredPosition;
        
        // Clears tracks and resets the pose before the skin is set, so nothing is left over from
        // the last animation. The skin name is "hero" plus the id, for example "hero3".
        _animation.GetComponent<SkeletonGraphic>().AnimationState.ClearTracks();
        _animation.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
        _animation.GetComponent<SkeletonGraphic>().Skeleton.SetSkin("hero" + _heroId);
        _animation.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "hero_timer_start", false);
        // Fires when the non-looping start animation completes. The handler unsubscribes itself,
        // so it runs once per entrance.
        _animation.GetComponent<SkeletonGraphic>().AnimationState.Complete += FlyToOriginalPosition;
    }

    private void FlyToOriginalPosition(Spine.TrackEntry trackEntry = null)
    {
        _animation.GetComponent<SkeletonGraphic>().AnimationState.Complete -= FlyToOriginalPosition;

        // The curve dips 50 units down and left of the centre, then ends at the saved spot. It is
        // a Catmull-Rom path over 1.2 seconds with a cubic ease-in.
        Vector3[] path = {
            new Vector3(_innerContainer.transform.localPosition.x - 50, _innerContainer.transform.localPosition.y - 50, 0),
            new Vector3(_originalPosition.x, _originalPosition.y, 0),
        };
        
        _innerContainer.transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D).SetEase(Ease.InCubic);

        if (_heroId == 2)
        {
            _timer.SetActive(true);
            _items.SetActive(false);
            _check.SetActive(false);
        }
        else
        {
            _timer.SetActive(false);
            _items.SetActive(true);
            _check.SetActive(false);
        }
        
        // Leaves the flying state by setting counting or ready.
        UpdateTimer();
    }

    private void UpdateTimer()
    {
	    var level = GameState.Instance.getUserLevel(-1, false);

	    // Hero 2 is ready from TYPHOON_LEVEL on. A higher hero is ready once every valuable item
	    // in its super order is held.
	    if ((_heroId == 2 && level >= TYPHOON_LEVEL) || (_heroId > 2 && CanCompleteCurrentSuperOrder()))
	    {
		    // The guard means the looping animation starts only when the state changes, not on
		    // every frame.
		    if (_currentState != STATE_TYPHOON_READY)
		    {
			    _currentState = STATE_TYPHOON_READY;
			    
			    _animation.GetComponent<SkeletonGraphic>().AnimationState.ClearTracks();
			    _animation.GetComponent<SkeletonGraphic>().Skeleton.SetSkin("hero" + _heroId);
			    _animation.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
			    _animation.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "hero_ready", true);

			    _timer.SetActive(false);
			    _items.SetActive(false);
			    _check.SetActive(true);

			    // For the storm, marking typhoonTimer as 1 makes later Check calls treat it as
			    // inactive, and the indicator hides itself; a super order keeps its check mark.
			    if (_heroId == 2)
			    {
				    GameState.Instance.typhoonTimer = 1;
				    GameState.Instance.AddItems(new List<ItemWithCount>() {new ItemWithCount {item_id = 11, item_count = 0} }, source: "Unknown");
				    
				    // Hiding the object stops Update, so the ready state is not checked again.
				    gameObject.SetActive(false);
			    }
		    }
	    }

	    // This is the opposite of the ready test, so with hero 2 or higher exactly one block runs.
	    // A hero id of 1 or -1 runs neither.
	    if ((_heroId == 2 && level < TYPHOON_LEVEL) || (_heroId > 2 && !CanCompleteCurrentSuperOrder()))
	    {
		    if (_currentState != STATE_TYPHOON_COUNTING)
		    {
			    _currentState = STATE_TYPHOON_COUNTING;
			    
			    _animation.GetComponent<SkeletonGraphic>().AnimationState.ClearTracks();
			    _animation.GetComponent<SkeletonGraphic>().Skeleton.SetSkin("hero" + _heroId);
			    _animation.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
			    _animation.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "hero_timer_glow", true);
		    }
	    }
	    
	    if (_heroId == 2 && _currentState != STATE_TYPHOON_READY)
	    {
		    // Shows the level from which the hero is available, using the localized format.
		    _timer.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), TYPHOON_LEVEL);
	    }
	    else if (_heroId > 2 && _currentState != STATE_TYPHOON_READY)
	    {
		    // Shows held against needed valuable items, for example "2 / 3".
		    _items.GetComponent<Text>().text = SuperOrderItemsInInventory() + " / " + SuperOrderItems();
	    }
    }

    private bool CanCompleteCurrentSuperOrder()
    {
	    return SuperOrderItemsInInventory() == SuperOrderItems();
    }

    private int SuperOrderItems()
    {
	    // Takes the first super order without Check's finish filter. Without any super order, [0]
	    // throws.
	    List<UserOrderCost> items = GameState.Instance.ordersHolder.list.Where((userOrder) => userOrder.pattern == UserOrder.PATTERN_SUPER)
		    .ToList()[0].cost;
	    
	    return items.Count((item) => item.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM);
    }
    
    private int SuperOrderItemsInInventory()
    {
	    List<UserOrderCost> items = GameState.Instance.ordersHolder.list.Where((userOrder) => userOrder.pattern == UserOrder.PATTERN_SUPER)
		    .ToList()[0].cost;

	    // An item counts as held when at least one is in the inventory, whatever the order asks
	    // for.
	    return items.Count((item) => item.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM && GameState.Instance.getItemCount(item.item_id, false) > 0);
    }

    public void Click()
    {
	    // A ready typhoon hero does nothing on click. A counting one opens the typhoon teaser, and
	    // a higher hero opens the Orders window on its super order's id.
	    if (_heroId == 2 && _currentState == STATE_TYPHOON_READY)
	    {
	    }
	    else if (_heroId == 2 && _currentState == STATE_TYPHOON_COUNTING)
	    {
		    GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_TYPHOON, () => { });
	    }
	    else if (_heroId > 2)
	    {
		    GameManager.instance.GUI.showWindow("Orders", GameState.Instance.ordersHolder.list.Where((userOrder) => userOrder.pattern == UserOrder.PATTERN_SUPER).ToList()[0].id, () => { }); 
	    }
    }
}
