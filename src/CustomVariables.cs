/*
 * Record with an id that pairs a name with a value; the value stays a string.
 */
using UnityEngine;

[System.Serializable]
public class CustomVariables : BaseIdClass {

	public string name;
	public string value;
}
