// Stand-in for Unity's UnityEngine.EventSystems: the event system, its input modules and pointer data; there are no raycasters, so the object under the pointer is whatever the host or a test marks.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem active;

		// Not in Unity: the UI object under the pointer, set by the host or a test (null: the pointer is over no UI).
		public GameObject pointerTarget;

		public static EventSystem current
		{
			get
			{
				if (active == null) active = new GameObject("EventSystem").AddComponent<EventSystem>();
				return active;
			}
		}

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return pointerTarget != null;
		}

		void OnEnable()
		{
			active = this;
		}

		// The enabled input module on this object processes the input each frame.
		internal BaseInputModule module;

		void Update()
		{
			if (module != null) module.Process();
		}
	}

	public class PointerEventData
	{
		public enum InputButton { Left }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class BaseInput : UIBehaviour
	{
		public int touchCount { get { return Input.touchCount; } }
		public Touch GetTouch(int index) { return Input.GetTouch(index); }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public BaseInput input { get { return GetComponent<BaseInput>(); } }
		public abstract void Process();

		EventSystem system;

		// As in Unity, a module needs an EventSystem on its object and registers with it.
		protected virtual void OnEnable()
		{
			system = GetComponent<EventSystem>();
			system.module = this;
		}

		protected virtual void OnDisable()
		{
			if (system.module == this) system.module = null;
		}
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public class MouseButtonEventData
		{
			public PointerEventData buttonData { get; set; }
		}

		public class ButtonState
		{
			public MouseButtonEventData eventData { get; set; }
		}

		public class MouseState
		{
			public ButtonState GetButtonState(PointerEventData.InputButton button)
			{
				return new ButtonState { eventData = new MouseButtonEventData { buttonData = PointerData() } };
			}
		}

		internal static PointerEventData PointerData()
		{
			return new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = EventSystem.current.pointerTarget } };
		}

		protected MouseState GetMousePointerEventData()
		{
			return new MouseState();
		}

		protected PointerEventData GetTouchPointerEventData(Touch touch, out bool pressed, out bool released)
		{
			pressed = touch.phase == TouchPhase.Began;
			released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			var data = PointerData();
			data.position = touch.position;
			return data;
		}

		protected void ClearSelection()
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public class StandaloneInputModule : PointerInputModule
	{
		GameObject pressed;

		// A press selects the object under the pointer (or nothing) and sends it the pointer down, as a tap on a UI element
		// does; lifting the finger sends the pressed object the pointer up, and clicks its button if the finger is still over it.
		public override void Process()
		{
			if (Input.touchCount == 0)
				return;
			var data = PointerData();
			var target = data.pointerCurrentRaycast.gameObject;
			var phase = Input.GetTouch(0).phase;
			if (phase == TouchPhase.Began)
			{
				pressed = target;
				EventSystem.current.SetSelectedGameObject(target);
				Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(data));
			}
			else if (phase == TouchPhase.Ended && pressed != null)
			{
				Send<IPointerUpHandler>(pressed, handler => handler.OnPointerUp(data));
				var button = (UI.Button)pressed.Search(typeof(UI.Button));
				if (pressed == target && button != null && button.interactable) button.onClick.Invoke();
				pressed = null;
			}
		}

		static void Send<T>(GameObject target, System.Action<T> send)
		{
			if (target != null) foreach (var c in target.components.ToArray()) if (c is T && !c.destroyed) send((T)(object)c);
		}
	}
}
