/*
 * Window whose message text is localized according to a bool payload.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class FriendVisitWindow : Window {

	Text windowText;
	
	
	// Use this for initialization
	void Awake () {
		windowText = transform.Find ("Text").GetComponent<Text> ();
	}

	public override void Init (object payload, System.Action callback)
	{
		base.Init (payload, callback);
		// The payload must be a bool: true shows the friend-visit text, false the return-home
		// text.
		bool toFriend = (bool)payload;
		windowText.text = LanguageManager.Instance.GetTextValue (toFriend ? "visit_friend" : "comeback_home");
	}
}
