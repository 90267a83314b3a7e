using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The asset bundles "icons" and "other". No bundle files are on this machine, so loading one makes blank
// sprites under the names the game looks its icons up by: for "icons" the names that follow from the
// configuration, for "other" the harvest tool, the move arrow and the land plot, which the code names itself.
public static class AssetBundleManager
{
	static Sprite[] icons = new Sprite[0];
	static Sprite[] other = new Sprite[0];

	public static void LoadFromFile(string bundleName, int version)
	{
		if (bundleName == "icons")
			icons = Blank(IconNames());
		else
			other = Blank(new[] { "pl_c_i", "arrow_move", "9x9_i" });
	}

	public static Sprite[] GetIcons()
	{
		return icons;
	}

	public static Sprite[] GetOther()
	{
		return other;
	}

	// Item icons (iconName and image + "_i"), the four growth stages of each seeded plant, building icons,
	// animal and animal product icons, and each hero's tab and new-hero portrait.
	static IEnumerable<string> IconNames()
	{
		return GameConfiguration.items.list.SelectMany(item => new[] { item.iconName, item.image + "_i" })
			.Concat(GameConfiguration.seedConfiguration.list.SelectMany(seed => Enumerable.Range(1, 4).Select(stage => seed.getSeedItem().image + "_" + stage)))
			.Concat(GameConfiguration.buildings.list.Select(building => building.iconName))
			.Concat(GameConfiguration.animalConfiguration.list.SelectMany(animal => new[] { animal.image + "_i", animal.image + "_c_i" }))
			.Concat(GameConfiguration.heroConfiguration.list.SelectMany(hero => new[] { "tab_her_" + hero.id + "_i", "hero" + hero.id + "_new" }));
	}

	static Sprite[] Blank(IEnumerable<string> names)
	{
		return names.Distinct().Select(name =>
		{
			var sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
			sprite.name = name;
			return sprite;
		}).ToArray();
	}
}
