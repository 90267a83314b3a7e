// Stand-in for the ProgressBar asset's ProgressBarBehaviour: keeps the bar's value (percent of the filler width) and its text,
// and calls its OnCompleteMethods on the frame after the bar is filled to 100%.
using UnityEngine;
using UnityEngine.Events;

namespace ProgressBar
{
	public class FillerInfo
	{
		public float MaxWidth = 100;
	}

	public class ProgressBarBehaviour : MonoBehaviour
	{
		public FillerInfo FillerInfo = new FillerInfo();
		public UnityEvent OnCompleteMethods = new UnityEvent();
		float currentText, maximumText, value;
		bool completeSent;

		public float Value { get { return value; } private set { this.value = value; completeSent = false; } }
		public string Text { get; private set; }

		public void SetCurrentValue(float percent) { Value = percent; }
		public void SetFillerSizeAsPercentage(float percent) { Value = percent; }
		public void SetFillerSize(float width) { Value = width / FillerInfo.MaxWidth * 100; }
		public void ResetBarValues() { Value = 0; }

		public void SetCurrentTextValue(float value) { currentText = value; ShowValues(); }
		public void SetMaximumTextValue(float value) { maximumText = value; ShowValues(); }
		public void SetText(string text) { Text = text; }

		void ShowValues() { Text = currentText + "/" + maximumText; }

		void Update()
		{
			if (Value < 100 || completeSent) return;
			completeSent = true;
			OnCompleteMethods.Invoke();
		}
	}
}
