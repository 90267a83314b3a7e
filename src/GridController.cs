/*
 * Draws a semi-transparent debug tile for every location cell, tinted by the string value stored
 * in the JSON grid.
 */
using UnityEngine;
using LitJson;
using Spine.Unity;
using SimpleJSON;

public class GridController : MonoBehaviour {
	public GameObject gridCell;

	public void drawGrid(JSONNode location) {
		GameObject gCell;

		for (int i = 0; i < Grid.LOCATION_X_SIZE; i++) {
			for (int j = 0; j < Grid.LOCATION_Y_SIZE; j++) {
				gCell = Instantiate(gridCell);

				string cellValue = location[i][j];

				// Values 0 to 3 get green, red, blue and yellow; any value containing ext gets
				// white, and anything else gets magenta.
				if (cellValue == "0") {
					gCell.GetComponent<SpriteRenderer>().color = new Color(0, 1, 0, 0.4f);
				} else if (cellValue == "1") {
					gCell.GetComponent<SpriteRenderer>().color = new Color(1, 0, 0, 0.4f);
				} else if (cellValue == "2") {
					gCell.GetComponent<SpriteRenderer>().color = new Color(0, 0, 1, 0.4f);
				} else if (cellValue == "3") {
					gCell.GetComponent<SpriteRenderer>().color = new Color(1, 1, 0, 0.4f);
				} else if (cellValue.IndexOf("ext") != -1) {
					gCell.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.4f);
				} else {
					gCell.GetComponent<SpriteRenderer>().color = new Color(1, 0, 1, 0.4f);
				}

				// The iso cell is converted to screen space in gridLayer's local frame and
				// TransformPoint makes it world space; assigning parent afterwards keeps that
				// world position.
				gCell.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(new Vector2(i, j)));
				gCell.transform.parent = GameManager.instance.background.gridLayer.transform;
			}
		}
	}
}
