using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Filters UI input while the tutorial blocks something: a press on an object the tutorial does not
/// allow clears the selection and skips the whole input pass for that frame.
/// </summary>
public class CustomStandaloneInput : StandaloneInputModule {
	public override void Process ()
	{
        if (GameManager.instance.TutorialEngine.IsSomethingBlocked())
        {
            // Touches take priority over the mouse. The mouse is checked only when no touch is
            // down.
            if (input.touchCount > 0)
            {
                for (int i = 0; i < input.touchCount; ++i)
                {
                    Touch touch = input.GetTouch(i);
                    // Indirect touches are ignored by this check. Every other touch is ray-cast,
                    // and one disallowed target is enough to drop all input this frame.
                    if (touch.type != UnityEngine.TouchType.Indirect)
                    {
                        bool pressed;
                        bool released;
                        var currentInnerPointerEventData = GetTouchPointerEventData(touch, out pressed, out released);
                        if (!GameManager.instance.TutorialEngine.CanClick(currentInnerPointerEventData.pointerCurrentRaycast.gameObject))
                        {
                            ClearSelection();
                            // Returning before base.Process means no press, drag or click events
                            // are sent, even for the touches that were allowed.
                            return;
                        }
                    }
                }
            }
            else if (!GameManager.instance.TutorialEngine.CanClick(GetMousePointerEventData().GetButtonState(PointerEventData.InputButton.Left).eventData.buttonData.pointerCurrentRaycast.gameObject))
            {
                ClearSelection();
                return;
            }
        }

        base.Process();
	}
}
