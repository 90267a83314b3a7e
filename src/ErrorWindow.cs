using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The error dialog LogHandler builds: message[0] is the title, [1] the text, [2] the button's label
// and an optional [3] "false" says the button must not close the window. That is the retry dialog:
// its button resends the last request and ServerActions closes the window once the answer comes.
public class ErrorWindow : Window
{
	bool _closeOnAction;

	void Awake()
	{
		transform.Find("GreenButton").GetComponent<Button>().onClick.AddListener(Accept);
	}

	public override void Init(object payload, Action callback)
	{
		base.Init(payload, callback);
		List<string> message = (List<string>)payload;
		transform.Find("Header").GetComponent<Text>().text = message[0];
		transform.Find("Text").GetComponent<Text>().text = message[1];
		transform.Find("GreenButton/Text").GetComponent<Text>().text = message[2];
		_closeOnAction = message.Count < 4 || message[3] != "false";
	}

	public override void Accept()
	{
		if (_closeOnAction)
			closeWindow(true);
		callback();
	}

	// The dialog waits for its button.
	public override void emptySpaceTap()
	{
	}
}
