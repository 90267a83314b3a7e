/*
 * Limits UI raycast hits to the shape of a 2D collider on the same object. The screen point is
 * projected onto the RectTransform's plane, and it counts as a hit only when the collider overlaps
 * that world point.
 */
using UnityEngine;

public class UIRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {

	Collider2D _myCollider;
	RectTransform _rectTransform;

	void Awake()
	{
		_myCollider = GetComponent<Collider2D>();
		_rectTransform = GetComponent<RectTransform>();
	}
	
	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera){
		
		Vector3 pos;
		bool valid = RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, screenPos, eventCamera, out pos);

		// If the projection fails, the point is rejected without testing the collider.
		if(valid){
			valid = _myCollider.OverlapPoint(pos);
		}

		return valid;
	}
}
