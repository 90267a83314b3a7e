/*
 * Toggles the panel's game object, deactivating it directly when IsHidden is set and otherwise
 * playing a hide animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomButtons : MonoBehaviour
{
	public bool IsHidden;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		if (IsHidden)
		{
			gameObject.SetActive(false);
			return;
		}
		// The object stays active until OnHide runs, which sets IsHidden and deactivates it.
		GetComponent<Animator>().Play("BottomGUI_hide");
	}

	public void OnShow()
	{
		IsHidden = false;
	}

	public void OnHide()
	{
		IsHidden = true;
		gameObject.SetActive(false);
	}
}
