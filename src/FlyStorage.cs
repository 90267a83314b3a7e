/*
 * A storehouse fill bar that shows while flying item icons are tracked and hides itself two
 * seconds after the last one is released. AddIcon registers an icon and shows the bar, and
 * BeforeDestroy drops the icon, refreshes the fill and restarts the close timer.
 */
using DG.Tweening;
using ProgressBar;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlyStorage : MonoBehaviour {
	private ProgressBarBehaviour _progressBar;
	/// <summary>
	/// Maps each icon to its item id and count; adding the same icon twice throws.
	/// </summary>
	public Dictionary<GameObject, KeyValuePair <int, int>> Icons = new Dictionary<GameObject, KeyValuePair <int, int>> ();
	
	// Use this for initialization
	void Awake () {
		_progressBar = transform.Find("Image").GetComponent<ProgressBarBehaviour>();
	}

	void Start () {
		UpdateProgress(true);
	}
	
	void OnDisable () {
		gameObject.SetActive(false);
	}
	
	public void AddIcon (GameObject icon, int item_id, int item_count) {
		Icons.Add(icon, new KeyValuePair <int, int>(item_id, item_count));
		gameObject.SetActive(true);
	}
	
	public void BeforeDestroy (GameObject icon) {
		if (Icons.ContainsKey(icon)) {
			Icons.Remove(icon);
		}
		if (GameManager.instance.background.isEditMode) {
			gameObject.SetActive(false);
			return;
		}
		if (gameObject.activeSelf) {
			UpdateProgress();
			StopCoroutine("TryToClose");
			StartCoroutine("TryToClose");
		}
	}
	
	public void UpdateProgress (bool initial = false) {
		float maxCount = GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
		float itemsCount = GameState.Instance.GetValuableItemsCount ();
		if (initial) {
			_progressBar.SetCurrentValue (itemsCount / maxCount * 100f);
		}
		_progressBar.SetMaximumTextValue (maxCount);
		_progressBar.SetCurrentTextValue (itemsCount);
		_progressBar.SetFillerSizeAsPercentage (itemsCount / maxCount * 100f);
	}
	
	/// <summary>
	/// Restarted by name on each release, so the bar hides only after two seconds have passed and
	/// no icons are left.
	/// </summary>
	private IEnumerator TryToClose () {
		yield return new WaitForSeconds(2f);
		if (Icons.Count == 0) {
			gameObject.SetActive(false);
		}
	}
}
