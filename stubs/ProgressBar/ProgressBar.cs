// Stand-in for the ProgressBar asset's ProgressBarBehaviour: keeps the bar's value (percent of the filler width) and its text.
using UnityEngine;

namespace ProgressBar
{
	public class FillerInfo
	{
		public float MaxWidth = 100;
	}

	public class ProgressBarBehaviour : MonoBehaviour
	{
		public FillerInfo FillerInfo = new FillerInfo();
		float currentText, maximumText;

		public float Value { get; private set; }
		public string Text { get; private set; }

		public void SetCurrentValue(float percent) { Value = percent; }
		public void SetFillerSizeAsPercentage(float percent) { Value = percent; }
		public void SetFillerSize(float width) { Value = width / FillerInfo.MaxWidth * 100; }
		public void ResetBarValues() { Value = 0; }

		public void SetCurrentTextValue(float value) { currentText = value; ShowValues(); }
		public void SetMaximumTextValue(float value) { maximumText = value; ShowValues(); }
		public void SetText(string text) { Text = text; }

		void ShowValues() { Text = currentText + "/" + maximumText; }
	}
}
