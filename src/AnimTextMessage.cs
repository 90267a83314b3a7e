/*
 * Shows a text message by writing its text into a Text component on animObject, then destroys its
 * own GameObject once more than three seconds have passed since Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimTextMessage : MonoBehaviour
{
	public string text;
	public GameObject animObject;

	Text textLabel;
	Animator animator;
	float startTime;
	
	void Start () {
		Init ();
		startTime = Time.time;
		textLabel.text = text;
	}
	
	/// <summary>
	/// Only fills components that are still null.
	/// </summary>
	private void Init()
	{
		if (textLabel == null)
		{
			textLabel = animObject.GetComponent<Text>();
		}
		if (animator == null)
		{
			animator = animObject.GetComponent<Animator>();
		}
	}
	
	void Update () {
		if (Time.time - startTime > 3f)
			Destroy (gameObject);
	}
}
