/*
 * Warehouse that shows one of five model variants according to its configuration level. While the
 * object is active it plays a randomly chosen one-shot Spine animation on the current variant
 * every 3 to 5 seconds. Clicking takes the warehouse upgrade advice and opens "StorageWindow".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Spine.Unity;

public class WarehouseBuilding : Building
{
	private GameObject _building;
	private GameObject _building2;
	private GameObject _building3;
	private GameObject _building4;
	private GameObject _building5;

	private SkeletonAnimation _currentAnimationObject;

	public override void Awake()
	{
		base.Awake();

		// All five variant objects must exist under ScaleObject, because each Find result is
		// dereferenced directly.
		_building = transform.Find("ScaleObject/Building").gameObject;
		_building2 = transform.Find("ScaleObject/Building2").gameObject;
		_building3 = transform.Find("ScaleObject/Building3").gameObject;
		_building4 = transform.Find("ScaleObject/Building4").gameObject;
		_building5 = transform.Find("ScaleObject/Building5").gameObject;
		indicatorType = Indicator.EXCLAMATION_INDICATOR;
	}
	
	public override void Start()
	{
		base.Start();

		// The animation coroutine starts after base.Start and runs for as long as Unity keeps this
		// object's coroutines alive.
		StartCoroutine(Animate());
	}
	
	public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick (fromSwype, swypeType, swypeItemId);

		GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.UpdateWarehouse, userBuilding.id);
		GameManager.instance.GUI.showWindow("StorageWindow");
	}
	
	public override void UpdateState()
	{
		base.UpdateState();
		
		int level = userBuilding.configuration.level;

		// Level ranges map to variants: below 2 uses Building, 2 to 3 uses Building2, 4 to 5 uses
		// Building3, 6 to 9 uses Building4, and 10 or more uses Building5. The first branch does
		// not assign _currentAnimationObject, so a warehouse that starts below level 2 is not
		// animated by Animate.
		if (level < 2)
		{
			_building.SetActive(true);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		} 
		else if (level < 4)
		{
			_building2.SetActive(true);
			_currentAnimationObject = _building2.GetComponent<SkeletonAnimation>();
			
			_building.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		} 
		else if (level < 6)
		{
			_building3.SetActive(true);
			_currentAnimationObject = _building3.GetComponent<SkeletonAnimation>();
			
			_building.SetActive(false);
			_building2.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		}
		else if (level < 10)
		{
			_building4.SetActive(true);
			_currentAnimationObject = _building4.GetComponent<SkeletonAnimation>();
			
			_building.SetActive(false);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building5.SetActive(false);
		} 
		else 
		{
			_building5.SetActive(true);
			_currentAnimationObject = _building5.GetComponent<SkeletonAnimation>();
			
			_building.SetActive(false);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
		}
	}
	
	private IEnumerator Animate()
	{
		// The loop never exits on its own; Unity stops it when the object is deactivated or
		// destroyed.
		while (true)
		{
			if (_currentAnimationObject != null)
			{
				// The integer Random.Range excludes its upper bound, so this picks "animation1" or
				// "animation2". The final false plays it once.
				_currentAnimationObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation" + Random.Range(1, 3), false);
			}
			
			// The float Random.Range includes both bounds, so each wait lasts between 3 and 5
			// seconds.
			yield return new WaitForSeconds(Random.Range(3.0f, 5.0f));
		}
	}
}
