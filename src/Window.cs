using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

// Base of the game's windows. Init shows the window with a short scale-up, closeWindow hides it with a
// scale-down and tells MainGUI, which then opens the next queued window. The callback is not run on
// close: windows that need it keep it themselves; Accept runs it for a plain confirm window.
public class Window : MonoBehaviour
{
	const float ANIMATION_TIME = 0.2f;
	const float HIDDEN_SCALE = 0.5f;

	protected Action callback;

	public bool IsOpening { get; private set; }
	public bool IsClosing { get; private set; }

	// A window can be closed by a tap only once it has opened and while it is not already closing.
	public bool CanBeClosed { get { return !IsOpening && !IsClosing; } }

	public virtual void Init(object payload, Action callback)
	{
		this.callback = callback;
		gameObject.SetActive(true);
		if (GameManager.instance != null && GameManager.instance.GUI != null)
			GameManager.instance.GUI.CurrentVisibleWindow = gameObject;

		IsOpening = true;
		IsClosing = false;
		transform.DOKill();
		transform.localScale = Vector3.one * HIDDEN_SCALE;
		transform.DOScale(Vector3.one, ANIMATION_TIME).OnComplete(WindowOpened);
	}

	public virtual void WindowOpened()
	{
		IsOpening = false;
	}

	// A tap on the dark overlay around the window.
	public virtual void emptySpaceTap()
	{
		closeWindow();
	}

	// The confirm button of a window that only asks, such as ExitWindow: it closes and runs the callback.
	public virtual void Accept()
	{
		closeWindow(true);
		callback();
	}

	public virtual void closeWindow(bool immediately = false)
	{
		if (!gameObject.activeSelf || !immediately && !CanBeClosed)
			return;

		transform.DOKill();
		IsOpening = false;
		if (immediately) {
			Hide();
			return;
		}
		IsClosing = true;
		transform.DOScale(Vector3.one * HIDDEN_SCALE, ANIMATION_TIME).OnComplete(Hide);
	}

	void Hide()
	{
		IsClosing = false;
		transform.localScale = Vector3.one;
		gameObject.SetActive(false);

		// The preloader's error window has no MainGUI around it.
		if (GameManager.instance == null || GameManager.instance.GUI == null)
			return;
		MainGUI gui = GameManager.instance.GUI;
		if (gui.CurrentVisibleWindow == gameObject)
			gui.CurrentVisibleWindow = gui.Windows.Values.FirstOrDefault(window => window.activeSelf);
		gui.OnWindowClose(name);
	}
}
