using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// An item button of the BottomItemsPanel. A press shows the item's hint. Dragged onto the map it is
// used: a swipe item (a seed or the sickle over beds, feed or the basket over animals) acts on every
// bed or animal it passes, and the panel's callback follows a swipe over beds; any other item is used
// on its building when dropped on it. A disabled item only shows its hint.
public class Draggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public object itemConfiguration;
	public Building building;
	public bool IsDisabled;

	bool _swypeBeds;
	bool _swypeAnimals;
	string _swypeType;
	bool _moveHintPanel = true;
	bool _isDragged;
	Vector3 _startPosition;
	List<MonoBehaviour> _swyped = new List<MonoBehaviour>();

	static MainGUI GUI { get { return GameManager.instance.GUI; } }
	static BottomPanel Panel { get { return GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>(); } }

	// Recipes carry no building of their own; they are used on the panel's.
	Building Target { get { return building != null ? building : Panel.Building; } }

	int ItemId { get { return itemConfiguration is BaseIdClass ? ((BaseIdClass)itemConfiguration).id : 0; } }

	public void SetSwypeBeds(bool isSwype, string swypeType)
	{
		_swypeBeds = isSwype;
		_swypeType = swypeType;
	}

	public void SetSwypeAnimals(bool isSwype, string swypeType)
	{
		_swypeAnimals = isSwype;
		_swypeType = swypeType;
	}

	// Without it the hint panel moves over the pressed item, which matters when the bar scrolls.
	public void DisableHintPanelMovement()
	{
		_moveHintPanel = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (itemConfiguration == null)
			return;
		Transform hint = Panel.transform.Find("RecipePanel");
		hint.GetComponent<RecipeHintPanel>().Init(itemConfiguration, Target);
		if (_moveHintPanel)
			hint.position = new Vector3(transform.position.x, hint.position.y, hint.position.z);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		HideHint();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		HideHint();
		if (IsDisabled)
			return;
		_isDragged = true;
		_startPosition = transform.localPosition;
		_swyped.Clear();
		GUI.AnyGUIElementIsDragged = true;
		GUI.CurrentDraggable = this;
		// A tutorial moves its arrow, and the click it allows, from the item to the drop target.
		GameManager.instance.TutorialEngine.Process();
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!_isDragged)
			return;
		transform.position = eventData.position;
		if (_swypeBeds || _swypeAnimals)
			Swype(eventData.position);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!_isDragged)
			return;
		bool swypedBeds = _swypeBeds && _swyped.Count > 0;
		bool used = !_swypeBeds && !_swypeAnimals && DroppedOnTarget(eventData.position);
		Clear();
		if (swypedBeds || used)
			Panel.InvokeCallback(itemConfiguration);
	}

	// Ends a drag without using the item, as when the panel hides under it.
	public void Clear()
	{
		if (!_isDragged)
			return;
		_isDragged = false;
		transform.localPosition = _startPosition;
		GUI.AnyGUIElementIsDragged = false;
		GUI.CurrentDraggable = null;
	}

	void HideHint()
	{
		Panel.transform.Find("RecipePanel").gameObject.SetActive(false);
	}

	// Each bed or animal under the finger is used once a drag, until a window (a purchase) opens.
	void Swype(Vector2 screenPosition)
	{
		List<GameObject> touched = GameManager.instance.background.GetAllTouchedObjects(Camera.main.ScreenToWorldPoint(screenPosition));
		if (touched == null)
			return;
		foreach (GameObject touchedObject in touched)
		{
			if (!_isDragged || GUI.AnyWindowIsVisible())
				return;
			if (_swypeBeds) {
				BedBuilding bed = touchedObject.GetComponent<BedBuilding>();
				if (bed != null && !_swyped.Contains(bed)) {
					_swyped.Add(bed);
					bed.ProcessTouch(true, _swypeType, ItemId);
				}
			} else {
				AnimalCollideCatcher catcher = touchedObject.GetComponent<AnimalCollideCatcher>();
				Animal animal = catcher != null ? catcher.animal : touchedObject.GetComponent<Animal>();
				if (animal != null && !_swyped.Contains(animal)) {
					_swyped.Add(animal);
					animal.OnClick(true, _swypeType);
				}
			}
		}
	}

	// On the map the item must land on its building. A window over the map (the mine's) takes the
	// item anywhere off the bar.
	bool DroppedOnTarget(Vector2 screenPosition)
	{
		if (GUI.AnyWindowIsVisible()) {
			RectTransform bar = Panel.transform as RectTransform;
			Vector2 local;
			return !(RectTransformUtility.ScreenPointToLocalPointInRectangle(bar, screenPosition, Camera.main, out local) && bar.rect.Contains(local));
		}
		List<GameObject> touched = GameManager.instance.background.GetAllTouchedObjects(Camera.main.ScreenToWorldPoint(screenPosition));
		return touched != null && touched.Exists(touchedObject => BuildingOf(touchedObject) == Target);
	}

	static Building BuildingOf(GameObject touchedObject)
	{
		TreeCollideCatcher tree = touchedObject.GetComponent<TreeCollideCatcher>();
		if (tree != null)
			return tree.tree;
		AnimalCollideCatcher animal = touchedObject.GetComponent<AnimalCollideCatcher>();
		return animal != null ? animal.animal.building : touchedObject.GetComponent<Building>();
	}
}
