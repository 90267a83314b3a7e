/*
 * Positions and labels the advice bubble. Init stores the advice and its building, and then Update
 * re-anchors the panel every frame. The anchor is above that building on screen, or beside the
 * shop button for bed-building advice.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvicePanel : Panel
{
    public Text text;

    private Adviser.AdviceHolder _advice;

    private void Update()
    {
        SetPosition();
    }

    private void SetPosition()
    {
        if (Building != null)
        {
            Transform building = Building.transform;

            // Lifts the anchor by half the building's sizeY scaled by 0.36, so sizeY 4 gives 0.72
            // units up.
            Vector3 offset = new Vector2(0f, Building.sizeY * 0.36f / 2f);
            Vector2 coord;

            RectTransformUtility.ScreenPointToLocalPointInRectangle((GameManager.instance.GUI.transform as RectTransform), Camera.main.WorldToScreenPoint(building.parent.TransformPoint(building.localPosition + offset)), Camera.main, out coord);

            transform.localPosition = coord;
        }
        else if (_advice.adviceType == Adviser.AdviceType.BuildBed)
        {
            // The offset scales with camera zoom: orthographicSize 5 places the panel 1.9 left and
            // 2.15 up from the shop button.
            gameObject.transform.position = GameManager.instance.GUI.shopButton.transform.position - new Vector3(0.38f, -0.43f) * Camera.main.orthographicSize;
        }
    }

    public void Init(Adviser.AdviceHolder advice)
    {
        _advice = advice;
        text.text = advice.adviceMessage;
        Building = advice.adviceBuilding;

        SetPosition();

        Debug.Log(string.Format("TYPE: {0}, BUILDIGN: {1}", advice.adviceType, advice.adviceBuilding));
    }

    public override void Hide(bool skipCameraRestoringPositions = false)
    {
        // Only raises the closed event, which restarts AdviceManager's cool-down; HideByAction is
        // what deactivates the panel.
        EventManager.TriggerEvent("EventManager.AdviceClosed");
    }

    public void HideByAction()
    {
        gameObject.SetActive(false);
    }
}
