/*
 * Keeps a GUI tutorial arrow pointed at one target: a building, a GUI element found by path, or an
 * animal. Each Bind method clears the other two targets, sets the arrow's rotation, activates it,
 * sets ArrowIsPointing on the tutorial engine and positions it at once. Update then repositions it
 * every frame, turning world positions into the GUI root's local space through the main camera.
 * Disabling the arrow clears the target and the flag.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{

    /// <summary>
    /// At most one of these three is set at a time, since each Bind method nulls the other two.
    /// </summary>
    private Building _bindedBuilding;
    private Animal _bindedAnimal;
    private string _bindedGuiElement;

    private void Update()
    {
        if (_bindedBuilding != null)
        {
            // Anchor priority: a TutorialArrowPosition child, else a TopCorner child, else the
            // building's own position.
            Transform cornerTransform = _bindedBuilding.transform.Find("TopCorner");

            Transform arrowTransform = _bindedBuilding.transform.Find("TutorialArrowPosition");

            Vector2 pos;
            if (arrowTransform != null)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                    Camera.main.WorldToScreenPoint(arrowTransform.parent.TransformPoint(arrowTransform.localPosition)), Camera.main, out pos);
            }
            else if (cornerTransform != null)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                                    Camera.main.WorldToScreenPoint(cornerTransform.parent.TransformPoint(cornerTransform.localPosition)), Camera.main, out pos);
            }
            else
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                                Camera.main.WorldToScreenPoint(_bindedBuilding.transform.parent.TransformPoint(_bindedBuilding.transform.localPosition)), Camera.main, out pos);
            }
            
            transform.localPosition = pos;
            // Moving to the last sibling draws the arrow above the GUI's other children.
            transform.SetAsLastSibling();
        }
        else if (_bindedGuiElement != null)
        {
            RectTransform element = GameManager.instance.GUI.transform.Find(_bindedGuiElement) as RectTransform;
            if (element != null)
            {
                // GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so the
                // average x of corners 1 and 2 is the horizontal centre.
                Vector3[] corners = new Vector3[4];
                element.GetLocalCorners(corners);
                Vector3 pointer;
                // This reads the quaternion's z component, not an angle: a 180-degree z rotation
                // gives z = sin(90°) = 1, so an upside-down arrow points at the element's bottom
                // edge; otherwise it points at the top edge.
                if (Mathf.Abs(transform.rotation.z - 1) < 0.1f)
                {
                    pointer = new Vector3((corners[1].x + corners[2].x) / 2f, corners[0].y, corners[0].z);
                }
                else
                {
                    pointer = new Vector3((corners[1].x + corners[2].x) / 2f, corners[2].y, corners[0].z);
                }
                transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(element.parent,
                    pointer + element.localPosition, GameManager.instance.GUI.gameObject);
                transform.SetAsLastSibling();
            }
        }
        else if (_bindedAnimal != null)
        {
            Transform arrowTransform = _bindedAnimal.transform.Find("TutorialArrowPosition");
            
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(arrowTransform.parent.TransformPoint(arrowTransform.localPosition)), Camera.main, out pos);

            transform.localPosition = pos;
            transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Because the bindings are cleared here, binding the same target again after the arrow was
    /// hidden passes the early-return check in the Bind methods.
    /// </summary>
    private void OnDisable()
    {
        Debug.Log("Arrow disabled");
        _bindedBuilding = null;
        _bindedGuiElement = null;
        _bindedAnimal = null;
        GameManager.instance.TutorialEngine.ArrowIsPointing = false;
    }

    public void BindToBuilding(Building building, bool moveCamera = true)
    {
        Debug.Log("Arrow to building");
        // Repeating the current target returns early, so the rotation is not reset and the camera
        // is not moved again.
        if (_bindedBuilding == building)
        {
            return;
        }
        _bindedBuilding = building;
        _bindedAnimal = null;
        _bindedGuiElement = null;
        transform.rotation = Quaternion.Euler(0f, 0f, 0);
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();

        if (moveCamera)
        {
            GameManager.instance.background.MoveToPosition(
                   building.transform.parent.TransformPoint(building.transform.localPosition));
        }
    }


    public void BindToGuiElement(string element, int rotation)
    {
        Debug.Log("Arrow to " + element);
        if (_bindedGuiElement == element)
        {
            return;
        }
        _bindedBuilding = null;
        _bindedAnimal = null;
        _bindedGuiElement = element;
        // rotation is in degrees about z; 180 makes Update aim at the element's bottom edge.
        transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
    }

    public void BindToAnimal(Animal animal)
    {
        Debug.Log("Arrow to animal");
        if (_bindedAnimal == animal)
        {
            return;
        }
        _bindedBuilding = null;
        _bindedAnimal = animal;
        _bindedGuiElement = null;
        transform.rotation = Quaternion.Euler(0f, 0f, 0);
        gameObject.SetActive(true);
        GameManager.instance.TutorialEngine.ArrowIsPointing = true;
        Update();
        // Unlike BindToBuilding, the camera always moves here, and it moves to the animal's
        // building rather than to the animal.
        GameManager.instance.background.MoveToPosition(
            animal.building.transform.parent.TransformPoint(animal.building.transform.localPosition));
    }
}
