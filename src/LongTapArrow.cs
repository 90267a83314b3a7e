/*
 * Shows a UI arrow that follows one building on screen while it is active.
 */
using UnityEngine;

public class LongTapArrow : MonoBehaviour
{
	public Building building;
	Animator animator;
	
	void Start()
	{
		animator = GetComponent<Animator>();
	}
	
	/// <summary>
	/// Projects the building to screen space and then into the GUI canvas each frame. ShowArrow
	/// sets building before activating the arrow.
	/// </summary>
	void Update()
	{
		var pos = building.transform.position;
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(pos), Camera.main, out localPos);
		transform.localPosition = localPos;
	}
	
	/// <summary>
	/// While the arrow is shown, later calls keep the first building.
	/// </summary>
	public void ShowArrow(Building building)
	{
		if (gameObject.active)
			return;
		
		this.building = building;
		gameObject.SetActive(true);
	}
	
	public void HideArrow()
	{
		if (!gameObject.active)
			return;
			
		gameObject.SetActive(false);
	}
}
