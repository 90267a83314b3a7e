// Stand-in for Unity's UnityEngine.UI (uGUI): the components the game reads and writes; there is no drawing or layout.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		float fill = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
	}

	public class Text : MaskableGraphic
	{
		string value = "";
		public string text { get { return value; } set { this.value = value ?? ""; } }
	}

	public class AnimationTriggers
	{
		public string normalTrigger { get; set; } = "Normal";
		public string highlightedTrigger { get; set; } = "Highlighted";
		public string pressedTrigger { get; set; } = "Pressed";
		public string disabledTrigger { get; set; } = "Disabled";
	}

	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
		public SpriteState spriteState { get; set; }
		public Animator animator { get { return GetComponent<Animator>(); } }
		/// <summary>
		/// Unity returns the button's target graphic as an Image; here it is whatever Image sits on
		/// the same object.
		/// </summary>
		public Image image { get { return GetComponent<Image>(); } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		/// <summary>
		/// Setting isOn here only stores the value; Unity's Toggle also raises its onValueChanged
		/// event when the value changes.
		/// </summary>
		public bool isOn { get; set; }
	}

	public class Scrollbar : Selectable { }

	// Scroll position only: with no layout there is no content size, so velocity is kept but moves nothing.
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		Vector2 position, reported;
		public bool horizontal { get; set; } = true;
		public bool inertia { get; set; } = true;
		public Scrollbar horizontalScrollbar { get; set; }
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public float horizontalNormalizedPosition { get { return position.x; } set { position.x = Mathf.Clamp01(value); } }
		public float verticalNormalizedPosition { get { return position.y; } set { position.y = Mathf.Clamp01(value); } }

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}

		// Unity reports a moved position once a frame, after the frame's scripts ran.
		void Update()
		{
			if (position == reported) return;
			reported = position;
			onValueChanged.Invoke(position);
		}
	}

	public abstract class LayoutGroup : UIBehaviour { }
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public static class LayoutRebuilder
	{
		/// <summary>
		/// This does nothing here; Unity recalculates the layout under layoutRoot at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect { }
	public class Outline : Shadow { }
}
