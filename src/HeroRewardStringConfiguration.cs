/*
 * Text row keyed by hero id and hero level.
 */
using System;
using ITSUtils;

[System.Serializable]
public class HeroRewardStringConfiguration : BaseIdClass {

	public string text;
	public int hero_id;
	public int hero_level;

}
