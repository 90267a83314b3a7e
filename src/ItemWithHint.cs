/*
 * Shows a name-and-description hint panel while a touch is held on a UI icon, then removes it when
 * the touch ends. Init supplies the configuration object and the icon's RectTransform, and Update
 * does nothing until both are set. On touch begin, Update builds the panel from the "HintPanel"
 * resource, fills its texts according to the configuration's type, hides it with zero alpha and
 * starts PositionHint. That coroutine makes the panel visible and tries placements around the icon
 * until the panel fits on screen. The panel is held in a static field, so only one hint exists at
 * a time across all instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemWithHint : MonoBehaviour {
	private object _itemConfiguration;
	private RectTransform _rect;
	private static GameObject _hintPanel;

	void Update() {
		if (_rect == null || _itemConfiguration == null)
			return;

		bool touchDownInRect = false;
		bool touchUpInRect = false;
		// Only the first touch is read; whether it actually hit this icon is decided by
		// Helpers.CheckIfGUIElementTouchedFirst below.
		if (Input.touchCount > 0) {
			var touch = Input.GetTouch(0);
			touchDownInRect = touch.phase == TouchPhase.Began;
			touchUpInRect = touch.phase == TouchPhase.Ended;
		}
			
		if (touchDownInRect && Helpers.CheckIfGUIElementTouchedFirst(gameObject)) {
			// The coroutine is stopped by name, which only affects coroutines started by name,
			// matching the StartCoroutine call below.
			StopCoroutine("PositionHint");
			// Because _hintPanel is static, this also removes a hint opened by another icon.
			if (_hintPanel != null) {
				Destroy(_hintPanel);
				_hintPanel = null;
			}
			_hintPanel = Instantiate(Resources.Load("HintPanel") as GameObject);
			_hintPanel.transform.SetParent(GameManager.instance.GUI.transform, false);

			// Animals get an empty description. A configuration of any other type leaves both
			// texts as they are in the prefab.
			if (_itemConfiguration is ItemConfiguration) {
				var item = _itemConfiguration as ItemConfiguration;

				_hintPanel.transform.Find("TextName").GetComponent<Text>().text = GameConfiguration.GetTranslation(item.name);
				_hintPanel.transform.Find("TextDesc").GetComponent<Text>().text = GameConfiguration.GetTranslation(item.description);
			} else if (_itemConfiguration is AnimalConfiguration) {
				var animal = _itemConfiguration as AnimalConfiguration;

				_hintPanel.transform.Find("TextName").GetComponent<Text>().text = GameConfiguration.GetTranslation(animal.name);
				_hintPanel.transform.Find("TextDesc").GetComponent<Text>().text = string.Empty;
			} else if (_itemConfiguration is BuildingConfiguration) {
				var building = _itemConfiguration as BuildingConfiguration;

				_hintPanel.transform.Find("TextName").GetComponent<Text>().text = GameConfiguration.GetTranslation(building.name);
				_hintPanel.transform.Find("TextDesc").GetComponent<Text>().text = GameConfiguration.GetTranslation(building.description);
			}

            // All alphas are set to 0 so the panel is not seen at its default place before
            // PositionHint moves it; PositionHint sets them back to 1.
            _hintPanel.GetComponent<Image>().color = new Color(_hintPanel.GetComponent<Image>().color.r,
            _hintPanel.GetComponent<Image>().color.g,
            _hintPanel.GetComponent<Image>().color.b,
            0);
			_hintPanel.transform.Find("TextName").GetComponent<Text>().color = new Color(_hintPanel.transform.Find("TextName").GetComponent<Text>().color.r,
			_hintPanel.transform.Find("TextName").GetComponent<Text>().color.g,
			_hintPanel.transform.Find("TextName").GetComponent<Text>().color.b,
			0);
			_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color = new Color(_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.r,
			_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.g,
			_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.b,
			0);
			StartCoroutine("PositionHint");
		}

		if (touchUpInRect) {
			StopCoroutine("PositionHint");
			if (_hintPanel != null) {
				Destroy(_hintPanel);
				_hintPanel = null;
			}
		}
	}
		
	private IEnumerator PositionHint() {

		// The panel is revealed and placed only after the end of the current frame.
		yield return new WaitForEndOfFrame();

		if (_hintPanel != null) {
			_hintPanel.GetComponent<Image>().color = new Color(_hintPanel.GetComponent<Image>().color.r, _hintPanel.GetComponent<Image>().color.g,
				_hintPanel.GetComponent<Image>().color.b, 1);

			_hintPanel.transform.Find("TextName").GetComponent<Text>().color = new Color(_hintPanel.transform.Find("TextName").GetComponent<Text>().color.r,
				_hintPanel.transform.Find("TextName").GetComponent<Text>().color.g,
				_hintPanel.transform.Find("TextName").GetComponent<Text>().color.b,
				1);
			_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color = new Color(_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.r,
				_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.g,
				_hintPanel.transform.Find("TextDesc").GetComponent<Text>().color.b,
				1);

			// GetLocalCorners returns bottom-left, top-left, top-right and bottom-right, in that
			// order.
			Vector3[] objectCorners = new Vector3[4];
			_rect.GetLocalCorners(objectCorners);
			Vector3 bottomMiddle = new Vector3((objectCorners[1].x + objectCorners[2].x) / 2f, objectCorners[0].y, objectCorners[0].z);
			Vector3 topMiddle = new Vector3((objectCorners[1].x + objectCorners[2].x) / 2f, objectCorners[1].y, objectCorners[0].z);
			Vector3 leftMiddle = new Vector3(objectCorners[0].x, ((objectCorners[0].y + objectCorners[1].y) / 2f), objectCorners[0].z);
			Vector3 rightMiddle = new Vector3(objectCorners[2].x, ((objectCorners[0].y + objectCorners[1].y) / 2f), objectCorners[0].z);
			// Each point pairs by index with a pivot in the list below. topMiddle with pivot (0.5,
			// 0) puts the panel's bottom centre on the icon's top edge, so the hint sits above the
			// icon. Corner 0 (bottom-left) with pivot (1, 1) puts the hint down and to the left.
			List<Vector3> points = new List<Vector3>() { topMiddle, bottomMiddle, leftMiddle, rightMiddle,
 	            objectCorners[0], objectCorners[1], objectCorners[2], objectCorners[3]};

			List<Vector2> pivots = new List<Vector2>() { new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(1f, 0.5f), new Vector2(0, 0.5f),
				new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0), new Vector2(0, 1)};

			var screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);

			// Candidates are tried in list order: above, below, left, right, then the four
			// diagonals. The loop stops at the first placement where all four panel corners are on
			// screen. If none fits, the panel stays at the last one tried, lower-right.
			for (int i=0; i<points.Count; i++) {
				_hintPanel.GetComponent<RectTransform>().pivot = pivots[i];
				// Adding the icon's localPosition turns the point from the icon's own space into
				// its parent's space. The helper then maps it into the GUI object's space.
				_hintPanel.transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(_rect.transform.parent, points[i] + _rect.transform.localPosition,
					GameManager.instance.GUI.gameObject);

				Vector3[] hintCorners = new Vector3[4];
				_hintPanel.GetComponent<RectTransform>().GetWorldCorners(hintCorners);
				// Panel world corners are projected through Camera.main and counted against a
				// rectangle covering the whole screen.
				int cornersOnScreenCount = hintCorners.Select(t => Camera.main.WorldToScreenPoint(t)).Count(tempScreenSpaceCorner => screenBounds.Contains(tempScreenSpaceCorner));
				if (cornersOnScreenCount == 4) {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Must be called before the hint can work; Update returns early while either value is null.
	/// </summary>
	public void Init(object itemConfiguration, RectTransform rect) {
		_itemConfiguration = itemConfiguration;
		_rect = rect;
	}

    /// <summary>
    /// Since the panel is shared, disabling any instance removes whatever hint is showing.
    /// </summary>
    private void OnDisable() {
        if (_hintPanel != null) {
            Destroy(_hintPanel);
            _hintPanel = null;
        }
    }
}
