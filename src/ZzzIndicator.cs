using UnityEngine;

// The sleeping "zzz" over a factory that has nothing to craft.
public class ZzzIndicator : MonoBehaviour
{
	public void ShowIndicator()
	{
		gameObject.SetActive(true);
	}

	public void HideIndicator()
	{
		gameObject.SetActive(false);
	}
}
