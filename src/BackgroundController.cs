/*
 * Runs the farm map's touch input by moving this background as the camera substitute. One-finger
 * drags pan the background transform and two-finger pinches change the main camera's orthographic
 * size. After every move, fixCameraPosition clamps the background to its BoxCollider2D and
 * updateConnectedObjects realigns the grid layer, gates and parallax layers. Each frame Update
 * resolves the object under the finger with GetTouchObject and routes touch-down and touch-up to
 * building selection and dragging in edit mode, clicks on buildings, animals and extensions, road
 * taps that walk the girl, or a long tap that enters edit mode. The selection and start-position
 * fields are shared by Update and the public place, discard, rotate and delete methods.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using System;

public class BackgroundController : MonoBehaviour
{
	/// <summary>
	/// Configuration type ids checked with IndexOf: such buildings cannot be picked up in edit mode
	/// (start-map edit excepted) and never trigger a long tap.
	/// </summary>
	[System.NonSerialized]
	public List<int> notMovableBuildigs = new List<int> { 0, 9, 7, 11, 10, 16, 4, 20, 21 };

	/// <summary>
	/// At a friend's farm only buildings whose configuration type is listed here respond to a tap.
	/// </summary>
	[System.NonSerialized]
	public List<int> friendClickableBuildings = new List<int> { 9 };

	/// <summary>
	/// World-unit tolerance: a touch whose end stays within 0.3 units of its start on both axes is
	/// treated as a tap, and a straight-line move beyond 0.3 marks the touch as a scroll.
	/// </summary>
	const float ACCEPTED_DELTA = 0.3f;
	/// <summary>
	/// Set once a long tap has fired so it fires only once per touch; touch-up clears it.
	/// </summary>
	private bool isLongTap = false;
	/// <summary>
	/// Touch-down time and world position; the long tap needs the finger to stay at exactly this
	/// position.
	/// </summary>
	private float mouseDownTime;
	private Vector3 mouseDownPosition;

	[Header ("Editor variables")]
	public GameObject gridLayer;
	public Vector3 gridOffset;
	public GameObject followingGridPrefab;
	public Parallax parallax2, parallax3;
	public Gates gates;
	public Vector3 gatesPosition;
	public Girl girl;
	public Vector2 girlStartPosition;

	[HideInInspector]
	public Building currentlySelected, currentlyDragging;

	[Header ("Other variables")]
	public float scrollSpeed = 1.15f;
	public float minZoom = 1f, maxZoom = 12f;

	[HideInInspector]
	public Vector3 currentlyDraggingOffset;
	/// <summary>
	/// Scroll state: the flag is set on a map touch-down, and mouseDownForScroll holds last frame's
	/// finger position so panning moves by per-frame deltas.
	/// </summary>
	private bool isMouseDownForScroll = false;
	private Vector3 mouseDownForScroll;
	/// <summary>
	/// Editor-only marker that follows the finger's grid position.
	/// </summary>
	private GameObject followingObject;
	/// <summary>
	/// Iso coordinates and local position of the selected building when it was picked up, used to
	/// put it back on discard.
	/// </summary>
	private Vector3 currentBuildingStartPosition, currentBuildingStartIsoPosition;
	private Vector3 startMousePosition;
	/// <summary>
	/// True once the finger has moved beyond ACCEPTED_DELTA; it suppresses building, animal and
	/// extension clicks for that touch.
	/// </summary>
	private bool _wasMoved = false;
	private bool _isReady = false;
	/// <summary>
	/// Object under the finger at touch-down; touch-up counts as a click only on this same object.
	/// </summary>
	private GameObject _touchedDownObject;

	//touch camera
	public float moveSpeed = 0.05f;
	/// <summary>
	/// Finger positions from the previous frame; Vector2.zero means none, so the first frame of a
	/// pinch only records positions and does not zoom.
	/// </summary>
	private Vector2 prevTouchPositionZero = Vector2.zero;
	private Vector2 prevTouchPositionOne = Vector2.zero;

	/// <summary>
	/// With the defaults the arrow appears after 0.2 s of holding and edit mode starts at 0.55 s
	/// (0.35 + 0.2).
	/// </summary>
	public float LONG_TAP_DELAY = 0.2f;
	public float LONG_TAP_TIME = 0.35f;

	public bool IsReady {
		get {
			return _isReady;
		}
	}

	/// <summary>
	/// True in both the regular edit mode and the start-map editor.
	/// </summary>
	public bool isEditMode {
		get {
			return (GameManager.instance.GUI.currentGameMode == MainGUI.MODE_EDIT
			|| GameManager.instance.GUI.currentGameMode == MainGUI.MODE_STARTMAP_EDIT);			
		}
	}

	/// <summary>
	/// Awake runs before any Start in the scene, so later Start methods can already reach
	/// GameManager.background and location.
	/// </summary>
	void Awake ()
	{
		GameManager.instance.background = this;
		GameManager.instance.location = new LocationController (); //nobody else can initialize this
	}

	/// <summary>
	/// Builds the map through LocationController, with the grid drawn only in the start-map editor,
	/// then aligns the dependent layers and gates and places the girl. IsReady stays false until
	/// all of this is done, and only then is GameManager asked to re-check readiness.
	/// </summary>
	void Start ()
	{
		if (GameManager.instance.GUI.currentGameMode == MainGUI.MODE_STARTMAP_EDIT) {
			GameManager.instance.location.drawGrid ();
		}
        
		GameManager.instance.location.fillBlockCells ();
		GameManager.instance.location.placeBuildings ();
		GameManager.instance.location.placeExtensions ();
		GameManager.instance.location.SetExtensionsAvaliability ();

		if (Application.isEditor && followingGridPrefab != null) {
			followingObject = Instantiate (followingGridPrefab);
			followingObject.transform.parent = gridLayer.transform;
		}
		updateConnectedObjects ();

		gates.UpdatePositions ();
		girl.MoveToFreePlace (Vector2.zero);

		_isReady = true;
		GameManager.instance.CheckReady ();

	}

	void Update ()
	{
		// While any window is open, dragging and scrolling are cancelled and the rest of the frame
		// is skipped, so no input reaches the map behind it.
		if (GameManager.instance.GUI.AnyWindowIsVisible ()) {
			currentlyDragging = null;
			isMouseDownForScroll = false;
			return;
		}
		// With no touch or with more than two touches these stay at zero; two touches only set
		// twoFingerTouch, and the pinch is handled at the end of Update.
		Vector3 worldMousePosition = Vector3.zero; 
		bool twoFingerTouch = false;
		Vector3 screenMousePosition = Vector3.zero;
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch (0);
			screenMousePosition = touch.position;
			worldMousePosition = Camera.main.ScreenToWorldPoint (touch.position);
		} else if (Input.touchCount == 2) {
			twoFingerTouch = true;
		}

		// Finger position in the grid layer's iso coordinates; converting it back gives the world
		// point of that iso position, which the editor marker follows.
		Vector3 isoMousePosition = Grid.scrToIso (gridLayer.transform.InverseTransformPoint (worldMousePosition));

		Vector3 worldIsoMousePosition = gridLayer.transform.TransformPoint (Grid.isoToScr (isoMousePosition));
		if (followingObject != null) {
			followingObject.transform.position = worldIsoMousePosition;
		}
		if (currentlyDragging != null) {

			// The edge band is a tenth of the screen width on every side, e.g. 108 px on a
			// 1080-wide screen; the step scales with zoom, e.g. 0.05 × size 6 = 0.3 world units
			// per frame.
			float individualEdgeScreenOffset = Screen.width / 10;
			float threshold = moveSpeed * Camera.main.orthographicSize;
        
			//check for screen edges 
			bool leftEdge = (screenMousePosition.x < individualEdgeScreenOffset);
			bool rightEdge = (Screen.width - screenMousePosition.x < individualEdgeScreenOffset);
			// Unity screen y grows upward, so topEdge is set near the bottom edge of the screen
			// and botEdge near the top edge.
			bool topEdge = (screenMousePosition.y < individualEdgeScreenOffset);
			bool botEdge = (Screen.height - screenMousePosition.y < individualEdgeScreenOffset);

			// The background moves toward the edge the finger is near, e.g. near the left edge it
			// moves right, bringing more of the map in from the left.
			Vector3 cameraOffset = new Vector3 ();
			if (leftEdge) {
				cameraOffset.x += threshold;
			}
			if (rightEdge) {
				cameraOffset.x -= threshold ;
			}
			if (topEdge) {
				cameraOffset.y += threshold;
			}
			if (botEdge) {
				cameraOffset.y -= threshold;
			}

			transform.position += cameraOffset;
			// The building is positioned so that its LeftCorner child, not its root, lands on the
			// target iso point; its iso position, availability and the save and end buttons are
			// then refreshed.
			Vector3 worldOffsetedIsoMousePosition = gridLayer.transform.TransformPoint (Grid.isoToScr (isoMousePosition + currentlyDraggingOffset));
			GameObject leftCorner = currentlyDragging.transform.Find ("LeftCorner").gameObject;
			currentlyDragging.transform.position = worldOffsetedIsoMousePosition - leftCorner.transform.localPosition;
			currentlyDragging.setIsoPosition (isoMousePosition + currentlyDraggingOffset);
			currentlyDragging.setAvailability ();
			// currentlyDragging is only ever set to the selected building, so currentlySelected
			// here is the building being dragged.
			GameManager.instance.GUI.buttonSave.interactable = GameManager.instance.GUI.buttonEnd.interactable = currentlySelected.canBePlaced;
			currentlyDragging.GetComponent<DepthPositioner> ().updatePositions ();
			currentlyDragging.updateBuilding ();
			fixCameraPosition ();
			updateConnectedObjects ();
		} else if (isMouseDownForScroll && !twoFingerTouch) {
			DOTween.Kill (Camera.main, false);
			DOTween.Kill (transform, false);
			bool isBackgroundClick = Math.Abs (startMousePosition.x - worldMousePosition.x) < ACCEPTED_DELTA &&
			                         Math.Abs (startMousePosition.y - worldMousePosition.y) < ACCEPTED_DELTA;
			if (!isBackgroundClick && GameManager.instance.GUI.CanHidePanels())
				GameManager.instance.GUI.HideAllPanels (false, true);
			// Moves by the finger's movement since last frame and stores the new position, keeping
			// the pan incremental.
			transform.position += worldMousePosition - mouseDownForScroll;
			mouseDownForScroll = worldMousePosition;
			// This uses straight-line distance while the tap test uses each axis separately, e.g.
			// a move of (0.25, 0.25) is 0.354 long, so it sets _wasMoved yet still counts as a
			// background click.
			if (Vector3.Distance (startMousePosition, worldMousePosition) > ACCEPTED_DELTA) {
				_wasMoved = true;
			}
			fixCameraPosition ();
			updateConnectedObjects ();
		}

		bool touchDown = false;
		bool touchUp = false;
		// Touch-down and touch-up are read only for exactly one finger.
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch (0);
			touchDown = touch.phase == TouchPhase.Began;
			touchUp = touch.phase == TouchPhase.Ended;
		}

		Building newSelected = null;
		Animal animal = null;
		Extension extension = null;
		bool touchedBuilding = false;
		bool touchedAnimal = false;
		bool touchedExtension = false;
		bool touchedRoad = false;
		bool hasCurrentlySelected = false;

		// Hit-testing runs only on touch-down and touch-up frames; on other frames all the touched
		// flags stay false.
		if (touchUp || touchDown) {
			GameObject touchObject = GetTouchObject (worldMousePosition);
			newSelected = touchObject.GetComponent<Building> ();
			var trucks = touchObject.GetComponent<Truck>() != null;
			var flyingChests = touchObject.GetComponent<FlyingChest>() != null;
			var flyingAdsChest = touchObject.GetComponent<AdsChest>() != null;

			// In edit mode an object that carries a Truck, FlyingChest or AdsChest is never
			// treated as a building.
			if (trucks && isEditMode)
				newSelected = null;

			if (flyingChests && isEditMode)
				newSelected = null;

			if (flyingAdsChest && isEditMode)
				newSelected = null;

			// In edit mode buildings whose type is in notMovableBuildigs cannot be picked; the
			// start-map editor is exempt so it can move any building.
			if (GameManager.instance.GUI.currentGameMode != MainGUI.MODE_STARTMAP_EDIT && newSelected != null && isEditMode && notMovableBuildigs.IndexOf (newSelected.userBuilding.configuration.type) != -1) {
				newSelected = null;
			}

			// Animals and extensions can't be touched in edit mode.
			animal = touchObject.GetComponent<Animal> ();
			if (animal != null && isEditMode)
				animal = null;
			extension = touchObject.GetComponent<Extension> ();
			if (extension != null && isEditMode)
				extension = null;

			touchedBuilding = newSelected != null;
			touchedAnimal = animal != null;
			touchedExtension = extension != null;

			//singular road case check
			touchedRoad = (touchObject.name == "Background") ||  
                (newSelected != null && newSelected.userBuilding.configuration != null && BuildingConfiguration.isRoad(newSelected.userBuilding.configuration.type));
			hasCurrentlySelected = currentlySelected != null;
		}


		// Records whether the touch began over a UI element; the touch-up handling below is
		// skipped for such touches, so a touch that starts on UI never clicks the map.
		if (touchDown) {
			GameManager.instance.GUI.AnythingWasTouchedOnTouchDown = EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId);
		}

		if (touchDown) {
			// Only touches that start outside the UI begin map interactions; the touched-down
			// object is chosen in priority animal, building, extension.
			if (!EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId)) {
				_touchedDownObject = null;
				mouseDownTime = Time.time;
				mouseDownPosition = worldMousePosition;
				if (touchedAnimal) {
					_touchedDownObject = animal.gameObject;
				} else if (touchedBuilding) {
					_touchedDownObject = newSelected.gameObject;
					newSelected.MouseDownAnimation ();
				} else if (touchedExtension) {
					_touchedDownObject = extension.gameObject;
				}
				GameManager.instance.GUI.AnyPanelIsActiveOnTouchDown = GameManager.instance.GUI.AnyPanelIsVisible ();
				// Dragging starts only when the finger goes down on the building that is already
				// selected and picked up, so the first tap selects and a later touch drags. The
				// offset is the LeftCorner's iso position minus the finger's, and it is added back
				// while dragging.
				if (touchedBuilding && isEditMode && newSelected.isUp) {
					if (currentlySelected == newSelected) {
						currentlyDragging = newSelected;
						newSelected.movedFromMouseDown = false;
						GameObject leftCorner = currentlyDragging.transform.Find ("LeftCorner").gameObject;
						currentlyDraggingOffset = Grid.scrToIso (gridLayer.transform.InverseTransformPoint (newSelected.transform.TransformPoint (leftCorner.transform.localPosition))) - isoMousePosition;
					}
				}

				// When the tutorial disables manual scrolling, no scroll starts and the scroll
				// start points keep their earlier values.
				if (!GameManager.instance.TutorialEngine.ManualMapScrollDisabled) {
					startMousePosition = worldMousePosition;
					isMouseDownForScroll = true;
					mouseDownForScroll = worldMousePosition;
				}
			}
		}

		if(touchUp && !GameManager.instance.GUI.AnythingWasTouchedOnTouchDown){
            
			// Animal, building and extension clicks need touch-up over the touched-down object; a
			// road or background tap counts on its own.
			bool button_was_clicked = 
                (touchedAnimal && _touchedDownObject == animal.gameObject) ||
                (touchedBuilding && _touchedDownObject == newSelected.gameObject) ||
                (touchedExtension && _touchedDownObject == extension.gameObject) ||
				touchedRoad;

			if (button_was_clicked) {
				currentlyDragging = null;
                
				if (!GameManager.instance.GUI.AnyPanelIsTouched ()) {
					if (touchedBuilding) {
						newSelected.MouseUpAnimation ();
						if (isEditMode) {
							// A different building can be picked up only when not placing a shop
							// purchase and either nothing is selected or the selection is lifted
							// and placeable; tapping a building that is already up changes
							// nothing.
							if (!GameManager.instance.GUI.editFromShop && (hasCurrentlySelected && currentlySelected.isUp && currentlySelected.canBePlaced || !hasCurrentlySelected)) {
								if (!newSelected.isUp) {
									if (hasCurrentlySelected) { //put down previously selected and select new
										if (!currentlySelected.canBePlaced) { // when currently moved to a bad place, return it back
											currentlySelected.setIsoPosition (currentBuildingStartIsoPosition);
											currentlySelected.transform.localPosition = currentBuildingStartPosition;
										}
										currentlySelected.putDown ();
									}
									SetCurrentlySelectedBuilding (newSelected);
								}
							} else {
								// The selection cannot be swapped, so only its availability and
								// the save and end buttons are refreshed.
								if (hasCurrentlySelected) {
									currentlySelected.setAvailability ();
									GameManager.instance.GUI.buttonSave.interactable = GameManager.instance.GUI.buttonEnd.interactable = currentlySelected.canBePlaced;
								}
							}
						}
					else if (!GameManager.instance.GUI.AnyGUIElementIsDragged) {

							if(GameManager.instance.GUI.CanHidePanels(newSelected))
								GameManager.instance.GUI.HideAllPanels (false, false);

							// At a friend's farm a building takes a tap only when its
							// configuration type is in friendClickableBuildings.
							var allowClick = !GameManager.instance.atFriendsFarm;
                            if (GameManager.instance.atFriendsFarm) {
								allowClick = newSelected.userBuilding.configuration != null 
									&& friendClickableBuildings.IndexOf (newSelected.userBuilding.configuration.type) != -1;
                            }

							// A touch that scrolled the map does not count as a tap on a building.
							if (!_wasMoved){
							    if (allowClick) {
									Debug.Log("Click building in normal mode " + newSelected.name);
								    newSelected.ProcessTouch ();
							    }
							}
							
						}
					}else {
						if(GameManager.instance.GUI.CanHidePanels(null, animal))
							GameManager.instance.GUI.HideAllPanels (false, false);

                        if (!GameManager.instance.atFriendsFarm) {
                            if (!GameManager.instance.GUI.AnyGUIElementIsDragged && !_wasMoved) {
                                if (touchedAnimal)
                                    animal.OnClick();
                                else if (touchedExtension)
                                    extension.OnClick();
                            }
                        }
					}
					// Same per-axis tap test as during scrolling, made against the scroll start
					// position.
					bool isBackgroundClick = Math.Abs (startMousePosition.x - worldMousePosition.x) < ACCEPTED_DELTA &&
                        Math.Abs (startMousePosition.y - worldMousePosition.y) < ACCEPTED_DELTA;
					// Outside edit mode, a still tap on the road or background walks the girl to
					// the tapped iso position.
					if (girl != null && !isEditMode && touchedRoad && isBackgroundClick) {
						girl.WalkTo (isoMousePosition);
					} else if (isEditMode) {
						// In edit mode a still tap moves the selected building so that it is
						// centered on the tapped cell, e.g. a tap at (10, 10) with sizeX 4 and
						// sizeY 2 places its origin at (8, 9).
						if (hasCurrentlySelected) {
							if (isBackgroundClick) {
								currentlySelected.placeOnIsoPositions (new Vector2 (isoMousePosition.x - currentlySelected.sizeX / 2, isoMousePosition.y - currentlySelected.sizeY / 2));
								currentlySelected.setAvailability ();
								GameManager.instance.GUI.buttonSave.interactable = GameManager.instance.GUI.buttonEnd.interactable = currentlySelected.canBePlaced;
							}
						}
					}
				}
			} else {
				if (!GameManager.instance.TutorialEngine.IsSomethingBlocked() && GameManager.instance.GUI.CanHidePanels())
					GameManager.instance.GUI.HideAllPanels (false, false);
			}
		}
		// Per-touch state is cleared on every single-finger touch-up, even one that began over UI.
		if (touchUp) {
			_touchedDownObject = null;
			currentlyDragging = null;
			ResetScrollVariables();
			isLongTap = false;
			GameManager.instance.GUI.longTapArrow.HideArrow();
		}
		var touching_for_long_tap = Input.touchCount == 1;
		// Long tap needs: the player's own farm, user level above 2, no tutorial block, one finger
		// that hasn't moved at all since touch-down (exact equality), no edit mode, and no long
		// tap already fired for this touch.
		if (!GameManager.instance.atFriendsFarm && GameState.Instance.getUserLevel() > 2 && !GameManager.instance.TutorialEngine.IsSomethingBlocked() 
			&& mouseDownPosition == worldMousePosition 
			&& touching_for_long_tap 
			&& !isEditMode 
			&& !isLongTap) {
			
			var touchObject = GetTouchObject (worldMousePosition);
			var building = touchObject.GetComponent<Building>();

			// Only buildings with a configuration whose type isn't in notMovableBuildigs qualify;
			// anything else hides the arrow.
			if (building != null && building.userBuilding.configuration != null && notMovableBuildigs.IndexOf (building.userBuilding.configuration.type) == -1){
			
				// After LONG_TAP_DELAY the arrow is shown on the building; after LONG_TAP_DELAY +
				// LONG_TAP_TIME the game switches to edit mode with this building picked up.
				if (Time.time - mouseDownTime >= LONG_TAP_TIME + LONG_TAP_DELAY)
				{
					GameManager.instance.GUI.longTapArrow.HideArrow();
					isLongTap = true;
					if (notMovableBuildigs.IndexOf (building.userBuilding.configuration.type) == -1)
					{
						building.MouseUpAnimation ();
						GameManager.instance.GUI.setEditMode ();
						SetCurrentlySelectedBuilding (building);
					}
				}
				else if (Time.time - mouseDownTime >= LONG_TAP_DELAY) {
					GameManager.instance.GUI.longTapArrow.ShowArrow(building);
				}
			} else {
				GameManager.instance.GUI.longTapArrow.HideArrow();
			}
		} else {
			GameManager.instance.GUI.longTapArrow.HideArrow();
		}
		//touch camera v2;
		bool twoFingersOnScreen = false;
		bool isPinch = false;
		float pinchDistance = 0.0f;

		if (Input.touchCount == 2) {
			// A second finger cancels any single-finger scroll.
			isMouseDownForScroll = false;
			Touch firstTouch = Input.GetTouch (0);
			Touch secondTouch = Input.GetTouch (1);
        
			float diffBetweenPrevTouches = (prevTouchPositionOne - prevTouchPositionZero).magnitude;
			float diffBetweenTouches     = (firstTouch.position - secondTouch.position).magnitude;

			// Example: fingers 300 px apart last frame and 280 px now give +20, so the view zooms
			// out.
			pinchDistance = diffBetweenPrevTouches - diffBetweenTouches; //positive when zoom out / negative when zoom in
        
			// A pinch needs positions from the previous frame and a non-zero change in finger
			// spacing.
			twoFingersOnScreen = prevTouchPositionZero != Vector2.zero && prevTouchPositionOne != Vector2.zero && pinchDistance != 0;
			isPinch = pinchDistance < 0;

			prevTouchPositionZero = firstTouch.position;
			prevTouchPositionOne  = secondTouch.position;
		} else {
			prevTouchPositionZero = Vector2.zero;
			prevTouchPositionOne = Vector2.zero;
		}
        
		if(twoFingersOnScreen && !GameManager.instance.TutorialEngine.ManualZoomDisabled)
		{
			DOTween.Kill(Camera.main, false);
			DOTween.Kill(transform, false);
			if (isPinch) {
				// The size changes by maxZoom × pinchDistance / shorter screen side, e.g. 12 × 20
				// / 1080 ≈ 0.22, and is clamped to [minZoom, maxZoom]; spreading the fingers gives
				// a negative change that shrinks the size.
				Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize + maxZoom * (pinchDistance/Mathf.Min(Screen.width, Screen.height)), minZoom);
			} else {
				Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize +  maxZoom * (pinchDistance/Mathf.Min(Screen.width, Screen.height)), maxZoom);
			}
        
			fixCameraPosition();
			updateConnectedObjects ();
		}
        
	}

	/// <summary>
	/// Picks the building up, shows its translated name and the edit buttons, and stores its stored
	/// coordinates and local position so discardCurrentBuilding can put it back.
	/// </summary>
	void SetCurrentlySelectedBuilding (Building newSelected)
	{
		newSelected.pickUp ();
		currentlySelected = newSelected;
		GameManager.instance.GUI.buildingName.gameObject.SetActive (true);
		GameManager.instance.GUI.buildingName.text = GameConfiguration.GetTranslation (currentlySelected.userBuilding.configuration.name);
		GameManager.instance.GUI.SetEditButtons ();
		currentBuildingStartIsoPosition = new Vector3 (currentlySelected.userBuilding.coords_x, currentlySelected.userBuilding.coords_y);
		currentBuildingStartPosition = currentlySelected.transform.localPosition;
	}

	/// <summary>
	/// Ends the scroll and clears the moved flag so the next touch starts fresh.
	/// </summary>
	public void ResetScrollVariables(){
		isMouseDownForScroll = false;
		_wasMoved = false;
	}

	/// <summary>
	/// For a shop purchase the building is first registered in game state and the location, and its
	/// finish time is set to now plus the configuration's upgrade time. In every case it is then
	/// put down, the selection is cleared and the edit buttons are refreshed. currentlySelected
	/// must be set.
	/// </summary>
	public void placeCurrentBuilding ()
	{
		Debug.Log ("Place current building");
		if (GameManager.instance.GUI.editFromShop) {
			//regular case when buying new building	
			GameState.Instance.buildingsHolder.add (currentlySelected.userBuilding);
			currentlySelected.userBuilding.finish_time = Helpers.GetCurrentTime () + currentlySelected.userBuilding.configuration.upgrade_time;
			GameManager.instance.location.PlacedBuildings.Add(currentlySelected.userBuilding, currentlySelected);
			currentlySelected.OnCreateBuilding ();
		}
		currentlySelected.putDown ();
		GameManager.instance.GUI.buildingName.gameObject.SetActive (false);
		currentlySelected = null;
		GameManager.instance.GUI.SetEditButtons ();
	}

	/// <summary>
	/// A shop purchase is removed entirely, since it was never added to game state. A moved
	/// existing building returns to the position saved at pick-up. It does nothing when nothing is
	/// selected.
	/// </summary>
	public void discardCurrentBuilding ()
	{
		if (currentlySelected != null) {
			if (GameManager.instance.GUI.editFromShop) {
				//totally remove new building
				currentlySelected.gameObject.SetActive (false);
				GameManager.instance.location.buildings.Remove (currentlySelected.gameObject);
				Destroy (currentlySelected.gameObject);
			} else { //return it back to original position
				currentlySelected.setIsoPosition (currentBuildingStartIsoPosition);
				currentlySelected.transform.localPosition = currentBuildingStartPosition;	
				currentlySelected.putDown ();
			}
			GameManager.instance.GUI.buildingName.gameObject.SetActive (false);
			currentlySelected = null;
			GameManager.instance.GUI.SetEditButtons ();
		}
	}

	/// <summary>
	/// Needs a selected building.
	/// </summary>
	public void rotateCurrentBuilding ()
	{
		Debug.Log ("Rotate current building");
		currentlySelected.invertRotation ();
	}

	/// <summary>
	/// Removes the selected building from game state, from both location collections and from the
	/// scene; the selection must be set.
	/// </summary>
	public void deleteCurrentBuilding ()
	{
		GameState.Instance.buildingsHolder.delete (currentlySelected.userBuilding);
		currentlySelected.gameObject.SetActive (false);
		GameManager.instance.location.buildings.Remove (currentlySelected.gameObject);
		GameManager.instance.location.PlacedBuildings.Remove (currentlySelected.userBuilding);
		Destroy (currentlySelected.gameObject);
		currentlySelected = null;
	}



	/// <summary>
	/// RaycastAll with a zero direction returns every 2D collider at the point. In edit mode the
	/// selected building wins outright; otherwise the first flying chest or ads chest hit wins.
	/// Other hits are grouped by kind and keyed by world y, and the lowest y in a group wins. A
	/// building beats an animal in edit mode or when the animal isn't walking. Then come buildings,
	/// extensions, finalizers (their parent is returned) and others. The result is null when
	/// nothing is hit.
	/// </summary>
	public GameObject GetTouchObject (Vector3 worldMousePosition)
	{
		RaycastHit2D[] hits = Physics2D.RaycastAll (worldMousePosition, Vector2.zero);
		if (hits.Length > 0) {
			Dictionary<float, GameObject> others = new Dictionary<float, GameObject> ();
			Dictionary<float, GameObject> animals = new Dictionary<float, GameObject> ();
			Dictionary<float, GameObject> buildings = new Dictionary<float, GameObject> ();
			Dictionary<float, GameObject> extensions = new Dictionary<float, GameObject> ();
			Dictionary<float, GameObject> finalizers = new Dictionary<float, GameObject> ();
			for (int i = 0; i < hits.Length; i++) {	
				if (isEditMode && currentlySelected != null && hits [i].transform.gameObject == currentlySelected.gameObject) {
					//force return building if it currently selected. Remeber that hits does not return object if it isn't activated
					return currentlySelected.gameObject;
				}
				Building newBuildingInfo = hits [i].transform.gameObject.GetComponent<Building> ();
				FlyingChest checkForFlyingChest = hits [i].transform.gameObject.GetComponent<FlyingChest> ();
				AdsChest checkForAdsChest = hits [i].transform.gameObject.GetComponent<AdsChest> ();
				AnimalCollideCatcher newAnimalInfo = hits [i].transform.gameObject.GetComponent<AnimalCollideCatcher> ();
				Extension newExtension = hits [i].transform.gameObject.GetComponent<Extension> ();
				TreeCollideCatcher newTreeInfo = hits [i].transform.gameObject.GetComponent<TreeCollideCatcher> ();
				FinalizeObject newFinalizer = hits [i].transform.gameObject.GetComponent<FinalizeObject> ();

				if (checkForFlyingChest != null) {
					return checkForFlyingChest.gameObject;
				}
				if (checkForAdsChest != null) {
					return checkForAdsChest.gameObject;
				}

				// Hits at the same y as an earlier hit in their group fall through the chain, so a
				// second building at an equal y ends up in another group or in others.
				var key = hits [i].transform.position.y;
				if (newBuildingInfo != null && !buildings.ContainsKey (key)) {
					buildings.Add (key, newBuildingInfo.gameObject);
				} else if (newTreeInfo != null && !buildings.ContainsKey (key)) {
					buildings.Add (key, newTreeInfo.tree.gameObject);
				} else if (newAnimalInfo != null && !animals.ContainsKey (key)) {
					animals.Add (key, newAnimalInfo.animal.gameObject);
				} else if (newExtension != null && !extensions.ContainsKey (key)) {
					extensions.Add (key, newExtension.gameObject);
				} else if (newFinalizer != null && !finalizers.ContainsKey (key)) {
					finalizers.Add (key, newFinalizer.gameObject);
				} else if (!others.ContainsKey (key)) {
					others.Add (key, hits [i].transform.gameObject);
				}
			}
            
			if (animals.Count > 0 && buildings.Count > 0) {
				Building testClosestBuilding = buildings [buildings.Keys.Min ()].GetComponent<Building> ();
				Animal testClosestAnimal = animals [animals.Keys.Min ()].GetComponent<Animal> ();
				return isEditMode || testClosestAnimal.currentState != AnimalStates.WALK ? testClosestBuilding.gameObject : testClosestAnimal.gameObject;
			} else if (buildings.Count > 0) {
				return buildings [buildings.Keys.Min ()];
			} else if (extensions.Count > 0) {
				return extensions [extensions.Keys.Min ()];
			} else if (finalizers.Count > 0) {
				return finalizers [finalizers.Keys.Min ()].transform.parent.gameObject;
			} else {
				return others [others.Keys.Min ()];
			}
		}
		return null;
	}
	/// <summary>
	/// Distinct objects under the point, or null (not an empty list) when nothing is hit.
	/// </summary>
	public List<GameObject> GetAllTouchedObjects (Vector3 worldMousePosition)
	{
		RaycastHit2D[] hits = Physics2D.RaycastAll (worldMousePosition, Vector2.zero);
		List<GameObject> touchedObject = new List<GameObject> ();
		if (hits.Length > 0) {
			for (int i = 0; i < hits.Length; i++) {	
				if (!touchedObject.Contains (hits [i].transform.gameObject)) {
					touchedObject.Add (hits [i].transform.gameObject);
				}
			}
			return touchedObject;
		}
		return null;
	}

	/// <summary>
	/// Returns true and clears the selection when nothing is selected or the selection is lifted
	/// and placeable; otherwise it returns false and leaves the selection in place.
	/// </summary>
	public bool putDownSelectedBuilding ()
	{
		if ((currentlySelected != null && currentlySelected.isUp && currentlySelected.canBePlaced) || currentlySelected == null) {
			if (currentlySelected != null) {		
				currentlySelected.putDown ();
				currentlySelected = null;
				GameManager.instance.GUI.buildingName.gameObject.SetActive (false);
				GameManager.instance.GUI.SetEditButtons ();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clamps the background so that its collider edges stay outside the view's half-extents
	/// measured around the world origin. Example: size 6 at 1920×1080 gives horizontal 10.67, and
	/// with collider extent 20 and zero offset x is kept within [-9.33, 9.33]. If the background is
	/// smaller than the view, both corrections apply and the later one wins.
	/// </summary>
	private void fixCameraPosition ()
	{
		float vertical = Camera.main.orthographicSize;
		float horizontal = vertical * Screen.width / Screen.height;

		Bounds boundsCollider2DBounds = GetComponent<BoxCollider2D> ().bounds;
		Vector3 boundsCollider2DOffset = GetComponent<BoxCollider2D> ().offset;

		Vector3 minCameraPosition = new Vector3 (boundsCollider2DOffset.x - boundsCollider2DBounds.extents.x, 0, 0) + transform.position;
		Vector3 maxCameraPosition = new Vector3 (boundsCollider2DOffset.x + boundsCollider2DBounds.extents.x, 0, 0) + transform.position;

		Vector3 minCameraPositionY = new Vector3 (0, boundsCollider2DOffset.y - boundsCollider2DBounds.extents.y, 0) + transform.position;
		Vector3 maxCameraPositionY = new Vector3 (0, boundsCollider2DOffset.y + boundsCollider2DBounds.extents.y, 0) + transform.position;

		if (minCameraPosition.x > -horizontal) {
			transform.position = new Vector3 (-boundsCollider2DOffset.x + -horizontal + boundsCollider2DBounds.extents.x, transform.position.y, transform.position.z);
		}
		if (maxCameraPosition.x < horizontal) {
			transform.position = new Vector3 (-boundsCollider2DOffset.x + horizontal - boundsCollider2DBounds.extents.x, transform.position.y, transform.position.z);
		}
		if (minCameraPositionY.y > -vertical) {
			transform.position = new Vector3 (transform.position.x, -boundsCollider2DOffset.y + -vertical + boundsCollider2DBounds.extents.y, transform.position.z);
		}
		if (maxCameraPositionY.y < vertical) {
			transform.position = new Vector3 (transform.position.x, -boundsCollider2DOffset.y + vertical - boundsCollider2DBounds.extents.y, transform.position.z);
		}
	}
    
	/// <summary>
	/// Keeps the grid layer at the background position plus gridOffset, resets the gates' local
	/// position and refreshes both parallax layers; it is called after every pan, zoom and tween
	/// step.
	/// </summary>
	private void updateConnectedObjects ()
	{
		gridLayer.transform.position = transform.position + gridOffset;
		gates.transform.localPosition = gatesPosition;
		parallax2.UpdatePosition ();
		parallax3.UpdatePosition ();
	}

	/// <summary>
	/// Tweens the background by minus the given position in local space over one second. NaN (the
	/// default) leaves the zoom alone; otherwise the camera size tweens to zoom. Earlier tweens are
	/// killed so only one runs, and every step re-clamps and realigns the connected layers.
	/// </summary>
	public void MoveToPosition (Vector3 position, float zoom = float.NaN)
	{
		if (!float.IsNaN (zoom)) {
			DOTween.Kill (Camera.main, false);
			Camera.main.DOOrthoSize (zoom, 1f);
		}
		DOTween.Kill (transform, false);
		transform.DOLocalMove (transform.localPosition - position, 1f).OnUpdate (delegate() {
			fixCameraPosition ();
			updateConnectedObjects ();
		});
	}

	/// <summary>
	/// Like MoveToPosition, but the position is the absolute local target of the background rather
	/// than an offset.
	/// </summary>
	public void MoveToBackgroundPosition (Vector3 position, float zoom = float.NaN)
	{
		if (!float.IsNaN (zoom)) {
			DOTween.Kill (Camera.main, false);
			Camera.main.DOOrthoSize (zoom, 1f);
		}
		DOTween.Kill (transform, false);
		transform.DOLocalMove (position, 1f).OnUpdate (delegate() {
			fixCameraPosition ();
			updateConnectedObjects ();
		});
	}
}
