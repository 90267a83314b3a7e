/*
 * Hero record with a display name, image, unlock level, linked item id and greeting texts.
 */
using UnityEngine;
using System;
using ITSUtils;

[System.Serializable]
public class HeroConfiguration : BaseIdClass {

	public string name;
	public string image;
	
	public int user_level;
	
	public int item_id;
	
	//hi
	public string greeting_title;
	public string greeting_text;
	public string greeting_social;
	
}
