/*
 * Reports each click of the attached Button to analytics by its object path. Without a Button,
 * nothing is hooked up.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnalyticsButton : MonoBehaviour
{
	void Start()
	{
		var button = GetComponent<Button>();

		if (button != null)
		{
			button.onClick.AddListener(TrackButtonClick);
		}
	}

	private void TrackButtonClick()
	{
		AnalyticsProcessor.TrackGUIElementClick(gameObject.GetGameObjectPath());
	}
}
