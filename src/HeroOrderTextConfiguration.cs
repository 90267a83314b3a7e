using UnityEngine;
using System;
using ITSUtils;

/// <summary>
/// Order text for a hero, keyed by hero_id.
/// </summary>
[System.Serializable]
public class HeroOrderTextConfiguration : BaseIdClass {

	//id персонажа
	
	public int hero_id;

	// id text
	public string text;

}
