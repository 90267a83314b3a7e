/*
 * Shows a colored badge with one content icon by switching child objects on and off to match a
 * color state and a content state. A number badge with a count of zero hides the whole indicator
 * instead of drawing a 0, unless the color state is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonIndicator : MonoBehaviour {

	public const int STATE_RED = 0;
	public const int STATE_GREEN = 1;
	public const int STATE_DISABLED = 2;

	public const int CONTENT_STATE_ALERT = 0;
	public const int CONTENT_STATE_CHECK = 1;
	public const int CONTENT_STATE_NUMBER = 2;

	public GameObject backgroundRed;
	public GameObject backgroundGreen;
	public GameObject contentAlert;
	public GameObject contentCheck;
	public GameObject contentNumber;

	/// <summary>
	/// Background and content are chosen separately. A color value other than red or green hides
	/// all backgrounds and content. Only STATE_DISABLED skips the content block, so any other
	/// unknown color still shows content.
	/// </summary>
	public void setState(int colorState, int contentState, int number = 1)
	{
		// For example, (STATE_GREEN, CONTENT_STATE_NUMBER, 0) deactivates this object and touches
		// no children.
		if (contentState == CONTENT_STATE_NUMBER && number==0 && colorState!=STATE_DISABLED)
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			if(colorState == STATE_RED)
			{
				backgroundRed.SetActive(true);
				backgroundGreen.SetActive(false);
			}
			else if(colorState == STATE_GREEN)
			{
				backgroundRed.SetActive(false);
				backgroundGreen.SetActive(true);
			}
			else
			{
				backgroundRed.SetActive(false);
				backgroundGreen.SetActive(false);

				contentAlert.SetActive(false);
				contentCheck.SetActive(false);
				contentNumber.SetActive(false);
			}

			if(colorState!=STATE_DISABLED)
			{
				if(contentState == CONTENT_STATE_ALERT)
				{
					contentAlert.SetActive(true);
					contentCheck.SetActive(false);
					contentNumber.SetActive(false);
				}
				else if(contentState == CONTENT_STATE_CHECK)
				{
					contentAlert.SetActive(false);
					contentCheck.SetActive(true);
					contentNumber.SetActive(false);
				}
				else
				{
					contentAlert.SetActive(false);
					contentCheck.SetActive(false);
					contentNumber.SetActive(true);

					contentNumber.GetComponent<Text>().text = number.ToString();
				}
			}
		}
	}
}
