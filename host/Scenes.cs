// What the Preloader and UserLocation scenes and the prefabs held, built from the game's own
// components. Art and layout are not built: the engine stand-in hands back blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
	// The windows of MainGUI.WindowsCollection, under the names the game looks them up by.
	static readonly Dictionary<string, Type> windows = new Dictionary<string, Type>
	{
		{ "Orders", typeof(OrdersWindow) }, { "DockWindow", typeof(DocksWindow) }, { "ShopWindow", typeof(ShopWindow) },
		{ "BuyWindow", typeof(BuyWindow) }, { "Bank", typeof(BankWindow) }, { "FinalizeWindow", typeof(FinalizeWindow) },
		{ "FriendVisitWindow", typeof(FriendVisitWindow) }, { "ErrorWindow", typeof(ErrorWindow) }, { "ExitWindow", typeof(Window) },
		{ "VideoAD", typeof(AdsWindow) }, { "HeroShare", typeof(HeroWindow) }, { "Diary", typeof(DiaryWindow) },
		{ "Lottery", typeof(LotteryWindow) }, { "Mine", typeof(MineWindow) }, { "TeaserWindow", typeof(TeaserWindow) },
		{ "TeaserDungeon", typeof(TeaserDungeonWindow) }, { "TutorAnimWindow", typeof(TutorialAnimationWindow) },
		{ "LevelUpWindow", typeof(LevelUpWindow) }, { "DailyBonusWindow", typeof(DailyBonusWindow) }, { "RateMe", typeof(RateMeWindow) },
		{ "SavingsWindow", typeof(SavingsWindow) }, { "StorageWindow", typeof(StorageWindow) }, { "BubbleChest", typeof(BubbleChestWindow) },
		{ "FriendsWindow", typeof(FriendsWindow) }, { "SettingsWindow", typeof(SettingsWindow) },
	};

	static readonly Dictionary<string, Type> panels = new Dictionary<string, Type>
	{
		{ MainGUI.BOTTOM_ITEMS_PANEL, typeof(BottomPanel) }, { MainGUI.CRAFT_PANEL, typeof(CraftPanel) },
		{ "SpeedUpPanel", typeof(SpeedUpPanel) }, { "AdvicePanel", typeof(AdvicePanel) },
	};

	// The Building class of each configuration type.
	static readonly Dictionary<int, Type> buildingClasses = new Dictionary<int, Type>
	{
		{ BuildingConfiguration.BUILDING_TYPE_PLANT, typeof(BedBuilding) }, { BuildingConfiguration.BUILDING_TYPE_TREE, typeof(TreeBuilding) }, { BuildingConfiguration.BUILDING_TYPE_FACTORY, typeof(CraftBuilding) }, { BuildingConfiguration.BUILDING_TYPE_TRASH, typeof(TrashBuilding) },
		{ BuildingConfiguration.BUILDING_TYPE_ANIMALS, typeof(AnimalBuilding) }, { BuildingConfiguration.BUILDING_TYPE_WAREHOUSE, typeof(WarehouseBuilding) }, { BuildingConfiguration.BUILDING_TYPE_DESK, typeof(OrdersBuilding) }, { BuildingConfiguration.BUILDING_TYPE_HOUSE, typeof(HouseBuilding) },
		{ BuildingConfiguration.BUILDING_TYPE_BERTH, typeof(DockBuilding) }, { BuildingConfiguration.BUILDING_TYPE_AIRPORT, typeof(AirportBuilding) }, { BuildingConfiguration.BUILDING_TYPE_MINE, typeof(MineBuilding) }, { BuildingConfiguration.BUILDING_TYPE_DECOR, typeof(DecorBuilding) },
		{ BuildingConfiguration.BUILDING_TYPE_FENCE, typeof(FenceBuilding) }, { BuildingConfiguration.BUILDING_TYPE_ROAD, typeof(CustomRoadBuilding) }, { BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM, typeof(CustomRoadBuilding) },
		{ BuildingConfiguration.BUILDING_TYPE_GOOD_STALL, typeof(GoodStallBuilding) }, { BuildingConfiguration.BUILDING_TYPE_LOTTERY, typeof(LotteryBuilding) }, { BuildingConfiguration.BUILDING_TYPE_ELEVATOR, typeof(ElevatorBuilding) },
	};

	static GameObject gameManagerPrefab;

	public static void Boot()
	{
		SceneManager.Builder = Build;
		SceneManager.LoadScene("Preloader");
	}

	static void Build(string scene)
	{
		if (scene == "Preloader")
			BuildPreloader();
		else
			BuildUserLocation();
	}

	static void BuildPreloader()
	{
		var canvas = Root("Canvas");
		canvas.AddComponent<ServerActions>();
		canvas.AddComponent<LogHandler>();
		Child(canvas, "ErrorWindow", typeof(ErrorWindow)).SetActive(false);
		canvas.AddComponent<Preloader>();
		canvas.SetActive(true);
	}

	static void BuildUserLocation()
	{
		if (gameManagerPrefab == null)
			RegisterPrefabs();

		var loader = Root("Loader");
		loader.AddComponent<Loader>().gameManager = gameManagerPrefab;

		Root("SoundPlayer").AddComponent<SoundPlayer>();
		// The event system runs the game's own input module, which drops the presses that a tutorial step does not allow.
		Root("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<CustomStandaloneInput>();

		var background = Root("Background");
		// The map's collider spans the grid: the view is held over it and a tap on open ground hits it.
		var ground = background.AddComponent<BoxCollider2D>();
		var corner = Grid.isoToScr(new Vector3(Grid.LOCATION_X_SIZE, 0));
		ground.size = new Vector2(2 * corner.x, 2 * corner.y);
		ground.offset = new Vector2(0, corner.y);
		// The view starts over the start farm, within the bounds that the map keeps it in.
		background.transform.localPosition = -(Vector3)Grid.isoToScr(new Vector3(42, 15));
		var controller = background.AddComponent<BackgroundController>();
		controller.gridLayer.AddComponent<GridController>();
		controller.parallax2 = Root("Parallax2").AddComponent<Parallax>();
		controller.parallax3 = Root("Parallax3").AddComponent<Parallax>();
		controller.parallax2.background = controller.parallax3.background = controller;
		controller.gates = Root("Gates").AddComponent<Gates>();
		controller.gates.gates1 = Child(controller.gates.gameObject, "Gates1", typeof(DepthPositioner)).GetComponent<DepthPositioner>();
		controller.gates.gates2 = Child(controller.gates.gameObject, "Gates2", typeof(DepthPositioner)).GetComponent<DepthPositioner>();
		// The girl walks the map; she is no tap target, so she has no collider.
		controller.girl = Child(background, "Girl", typeof(DepthPositioner), typeof(Girl)).GetComponent<Girl>();
		controller.girl.moveSpeed = controller.girl.animationSpeed = 1;

		// The truck parks on its road beside the order house and drives off the map's edge (the game reads its
		// parent's space); the road is part of the map.
		var truck = Root("Truck");
		var road = Child(background, "Road");
		road.transform.localPosition = Grid.isoToScr(new Vector3(60, 0));
		truck.transform.SetParent(road.transform, false);
		BuildingParts(truck, typeof(Truck));

		var gui = Root("Canvas");
		var main = gui.AddComponent<MainGUI>();
		main.normalMode = Child(gui, "NormalMode");
		main.editorMode = Child(gui, "EditModeGUI");
		main.editStartMode = Child(gui, "EditStartMode");
		main.backgroundOverlay = Child(gui, "BackgroundOverlay");
		Child(gui, "ServiceButtons", typeof(ResetScript));
		main.FlyingChest = BuildingObject("FlyingChest", typeof(FlyingChest), gui);
		main.AdsChest = BuildingObject("AdsChest", typeof(AdsChest), gui);
		// At rest the chests wait outside the view, even zoomed out, out of the map's way; each flies a path of its
		// own, the ad chest's below the flying chest's, so that the two never cover each other.
		main.FlyingChest.transform.localPosition = new Vector3(-25, 0);
		main.AdsChest.transform.localPosition = new Vector3(-25, -2);
		Waypoints(main.FlyingChest.GetComponent<FlyingChest>().Waypoints, gui, Vector3.zero);
		Waypoints(main.AdsChest.GetComponent<AdsChest>().Waypoints, gui, new Vector3(0, -2));
		Child(main.normalMode, "BottomGUI", typeof(BottomButtons));
		main.normalMode.transform.Find("ExpProgress/Image/Lable_Level").GetComponent<Text>().text = "1";
		// The exp bar calls MainGUI back when it has filled up.
		main.normalMode.transform.Find("ExpProgress").GetComponent<ProgressBar.ProgressBarBehaviour>().OnCompleteMethods.AddListener(main.onExpBarFillComplete);
		main.FlyStorage = Child(main.normalMode, "FlyStorage", typeof(FlyStorage));
		main.DialogPanel = Child(gui, "DialogPanel", typeof(DialogPanel));
		main.DialogPanel.SetActive(false);
		main.Comix0 = Comix(gui, "Comix0");
		main.Comix1 = Comix(gui, "Comix1");
		main.Comix2 = Comix(gui, "Comix2");
		main.Comix3 = Comix(gui, "Comix3");
		main.TutorialArrow = Child(gui, "TutorialArrow", typeof(TutorialArrow));
		main.FriendsIndicator = Child(main.normalMode, "FriendsIndicator", typeof(ButtonIndicator)).GetComponent<ButtonIndicator>();
		main.BoatsIndicator = Child(main.normalMode, "BoatsIndicator", typeof(ButtonIndicator)).GetComponent<ButtonIndicator>();
		main.OrdersIndicator = Child(main.normalMode, "OrdersIndicator", typeof(ButtonIndicator)).GetComponent<ButtonIndicator>();
		main.DiaryIndicator = Child(main.normalMode, "DiaryIndicator", typeof(ButtonIndicator)).GetComponent<ButtonIndicator>();
		main.DiaryButton = Child(main.normalMode, "DiaryButton");
		main.ShopIndicator = Child(main.normalMode, "ShopIndicator", typeof(ButtonIndicator)).GetComponent<ButtonIndicator>();
		main.SuperHeroIndicator = Child(main.normalMode, "SuperHeroIndicator", typeof(SuperHeroIndicator)).GetComponent<SuperHeroIndicator>();
		// The hero quest indicator's badge.
		main.normalMode.transform.Find("LeftSidebar/QuestIndicator/Indicator").gameObject.AddComponent<ButtonIndicator>();
		main.longTapArrow = Child(gui, "LongTapArrow", typeof(LongTapArrow)).GetComponent<LongTapArrow>();
		main.longTapArrow.gameObject.SetActive(false);
		main.WindowsCollection = windows.Select(w => Child(gui, w.Key, w.Value)).ToArray();
		main.PanelsCollection = panels.Select(p => Child(gui, p.Key, p.Value)).ToArray();
		foreach (var window in main.WindowsCollection)
			window.SetActive(false);
		foreach (var panel in main.PanelsCollection)
			panel.SetActive(false);
		// The bottom bar and the craft panel end their hide clip by switching off; the speed-up panel has no
		// animator and switches off at once.
		Named(main.PanelsCollection, MainGUI.BOTTOM_ITEMS_PANEL).GetComponent<Animator>().StandInEndEvent("BottomPanel_hide", "DeactivatePanel");
		Named(main.PanelsCollection, MainGUI.CRAFT_PANEL).GetComponent<Animator>().StandInEndEvent("Craft_hide", "DeactivatePanel");
		Named(main.PanelsCollection, "SpeedUpPanel").StandInLacks(typeof(Animator));
		// Each panel covers its own part of the screen (10 units high at the start's zoom): the bottom bar and the
		// craft panel a strip along the bottom edge, the speed-up and advice bubbles a box above what they point at.
		foreach (var strip in new[] { MainGUI.BOTTOM_ITEMS_PANEL, MainGUI.CRAFT_PANEL })
		{
			var rect = (RectTransform)Named(main.PanelsCollection, strip).transform;
			rect.sizeDelta = new Vector2(18, 2);
			rect.localPosition = new Vector3(0, -4);
		}
		foreach (var bubble in new[] { "SpeedUpPanel", "AdvicePanel" })
		{
			var rect = (RectTransform)Named(main.PanelsCollection, bubble).transform;
			rect.sizeDelta = new Vector2(2, 1);
			rect.pivot = new Vector2(0.5f, -0.6f);
		}
		// The bottom bar's item templates, which are Draggable, and its recipe hint.
		var bar = Named(main.PanelsCollection, MainGUI.BOTTOM_ITEMS_PANEL);
		foreach (var template in new[] { "Button", "ButtonDisabled" })
			Child(bar.transform.Find("ScrollView/Viewport/Content").gameObject, template, typeof(Draggable));
		Child(bar, "RecipePanel", typeof(RecipeHintPanel));
		// The craft panel's running slot template, with its countdown, which redraws the panel when the craft ends.
		var craft = Named(main.PanelsCollection, MainGUI.CRAFT_PANEL).GetComponent<CraftPanel>();
		craft.transform.Find("CraftActive/CraftCounter/Text").gameObject.AddComponent<CountdownTimer>().callback.StandInPersistent(craft.RedrawContents);
		// The buy window's item row template, which shows its hint when held.
		Named(main.WindowsCollection, "BuyWindow").transform.Find("ItemContainer/Item").gameObject.AddComponent<ItemWithHint>();
		Regions(Named(main.WindowsCollection, "Orders").GetComponent<OrdersWindow>(), 7, 3);
		// The friends window's tab badges.
		for (int tab = 1; tab <= 4; tab++)
			foreach (var state in new[] { "TabActive", "TabInactive" })
				Named(main.WindowsCollection, "FriendsWindow").transform.Find("Panel/" + state + "/Tab" + tab + "/Indicator").gameObject.AddComponent<ButtonIndicator>();
		// The shop's tabs, with the badges that count the unwatched buildings of each.
		for (int tab = 1; tab <= 5; tab++)
			Named(main.WindowsCollection, "ShopWindow").transform.Find("ShopTab" + tab + "/Indicator").gameObject.AddComponent<ButtonIndicator>();
		// The level-up window's unlock tile template, which shows its hint when held.
		Named(main.WindowsCollection, "LevelUpWindow").transform.Find("ScrollView/Viewport/Content/Item").gameObject.AddComponent<ItemWithHint>();
		// The finalize window's cost row templates, which show their hint when held.
		foreach (var row in new[] { "ItemsBlock/ItemYes", "ItemsBlock/ItemNo" })
			Named(main.WindowsCollection, "FinalizeWindow").transform.Find(row).gameObject.AddComponent<ItemWithHint>();
		// The diary's hero tab badges, and its letter pages (two at least, so that neighbouring letters differ).
		var diary = Named(main.WindowsCollection, "Diary").GetComponent<DiaryWindow>();
		for (int hero = 1; hero <= 9; hero++)
			diary.transform.Find("Indicators/Indicator" + hero).gameObject.AddComponent<ButtonIndicator>();
		diary.LetterPagesSprites.AddRange(new[] { new Sprite { name = "Page1" }, new Sprite { name = "Page2" } });
		// The exit window's confirm button quits the game.
		var exit = Named(main.WindowsCollection, "ExitWindow").GetComponent<Window>();
		Child(exit.gameObject, "GreenButton").GetComponent<Button>().onClick.AddListener(exit.Accept);
		// The daily bonus window's countdown to the next bonus.
		Child(Named(main.WindowsCollection, "DailyBonusWindow"), "TextTimer", typeof(CountdownTimer));

		// Unity's script order: Loader first, and BackgroundController.Start before MainGUI.Start.
		loader.SetActive(true);
		foreach (var root in new[] { "SoundPlayer", "EventSystem", "Background", "Parallax2", "Parallax3", "Gates", "Truck", "Canvas" })
			Roots[root].SetActive(true);
		Roots.Clear();
	}

	static GameObject Named(GameObject[] objects, string name)
	{
		return objects.First(o => o.name == name);
	}

	static readonly Dictionary<string, GameObject> Roots = new Dictionary<string, GameObject>();

	// A scene root, built inactive so that its components wake once their fields are set.
	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		Roots[name] = go;
		return go;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		foreach (var type in components)
			go.AddComponent(type);
		return go;
	}

	// The order house's map: regions with their city pins, the map's tab group with its pin
	// templates, and the order panel's item templates.
	static void Regions(OrdersWindow orders, int count, int pins)
	{
		var map = Child(orders.gameObject, "Map", typeof(TabSwitcher)).GetComponent<TabSwitcher>();
		foreach (var pin in new[] { "1/PinPosition2/PinNormal", "1/PinPosition1/PinNormalReady", "1/PinPosition3/PinCancelled", "2/PinPosition1/PinNewHero", "2/PinPosition2/PinNewHeroReady" })
			map.transform.Find("MapMask/MapRegion" + pin).gameObject.AddComponent<TabSwitcher>().parentTabSwitcher = map;
		foreach (var item in new[] { "OrderPanel/OrderItemYes", "OrderPanel/OrderItemNo", "SuperOrderPanel/SuperOrderItemYes", "SuperOrderPanel/SuperOrderItemNo" })
			orders.transform.Find("OrderInfo/" + item).gameObject.AddComponent<ItemWithHint>();
		orders.regions = Enumerable.Range(1, count).Select(r => new OrdersWindow.RegionInfo
		{
			regionName = "region_" + r,
			regionObject = Child(orders.gameObject, "Region" + r),
			pins = Enumerable.Range(1, pins).Select(p => new OrdersWindow.PinInfo { cityName = "city_" + r + "_" + p, pinObject = Child(orders.gameObject, "Pin" + r + "_" + p) }).ToList()
		}).ToList();
	}

	// A tutorial comic: hidden until shown; a tap closes it.
	static GameObject Comix(GameObject gui, string name)
	{
		var comix = Child(gui, name);
		comix.SetActive(false);
		comix.GetComponent<Button>().onClick.AddListener(() => { comix.SetActive(false); gui.GetComponent<MainGUI>().OnComixClose(); });
		return comix;
	}

	// A building: its class, the sorting and corner helpers, a collider and the LeftCorner marker.
	static GameObject BuildingObject(string name, Type type, GameObject parent)
	{
		var go = Child(parent, name);
		BuildingParts(go, type);
		return go;
	}

	// The points a flying chest travels through, from the first one on.
	static void Waypoints(List<GameObject> waypoints, GameObject parent, Vector3 first)
	{
		for (int i = 0; i < 3; i++)
		{
			var point = Child(parent, "Waypoint" + i);
			point.transform.localPosition = first + new Vector3(i * 2, i, 0);
			waypoints.Add(point);
		}
	}

	static void BuildingParts(GameObject go, Type type)
	{
		var leftCorner = Child(go, "LeftCorner");
		go.AddComponent<PolygonCollider2D>();
		go.AddComponent<DepthPositioner>();
		go.AddComponent<CornersPositioner>().leftCorner = leftCorner;
		go.AddComponent(type);
	}

	// The prefabs: the GameManager, the buildings and animals made from the configuration, and the
	// small ones the game loads from Resources.
	static void RegisterPrefabs()
	{
		gameManagerPrefab = new GameObject("GameManager");
		PlayerLoop.MakeAsset(gameManagerPrefab);
		var manager = gameManagerPrefab.AddComponent<GameManager>();
		manager.ServerActions = gameManagerPrefab.AddComponent<ServerActions>();
		manager.AdviceManager = gameManagerPrefab.AddComponent<AdviceManager>();
		gameManagerPrefab.AddComponent<LogHandler>();
		manager.userLocationJson = Resources.Load<TextAsset>("location");

		var images = GameConfiguration.buildings.list.GroupBy(b => b.image).ToDictionary(g => g.Key, g => g.First().type);
		foreach (var fallback in new[] { "fc_21", "dc_topiary1", "trsh_3", "fc_5" })
			if (!images.ContainsKey(fallback))
				images[fallback] = fallback.StartsWith("trsh") ? BuildingConfiguration.BUILDING_TYPE_TRASH : fallback.StartsWith("dc") ? BuildingConfiguration.BUILDING_TYPE_DECOR : BuildingConfiguration.BUILDING_TYPE_FACTORY;
		foreach (var image in images)
		{
			var prefab = new GameObject(image.Key);
			Resources.Register("Buildings/" + image.Key, prefab);
			BuildingParts(prefab, buildingClasses[image.Value]);
			// The footprint in cells that the prefab held: the configuration's width and height.
			var footprint = GameConfiguration.buildings.list.FirstOrDefault(b => b.image == image.Key);
			if (footprint != null)
			{
				prefab.GetComponent<Building>().sizeX = footprint.width;
				prefab.GetComponent<Building>().sizeY = footprint.height;
			}
			if (image.Value == BuildingConfiguration.BUILDING_TYPE_ANIMALS)
			{
				// A pen's collider spans the ground where its animals stand and roam.
				prefab.GetComponent<AnimalBuilding>().animalContainer = Child(prefab, "Animals");
				prefab.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-1.85f, -1), new Vector2(-1.85f, 0.6f), new Vector2(2.35f, 0.6f), new Vector2(2.35f, -1) };
			}
		}
		var ext = new GameObject("ext");
		Resources.Register("Buildings/ext", ext);
		Child(ext, "LeftCorner");
		ext.AddComponent<PolygonCollider2D>();
		ext.AddComponent<DepthPositioner>();
		ext.AddComponent<Extension>();

		manager.animalList = new List<GameObject>();
		foreach (var animal in GameConfiguration.animalConfiguration.list)
		{
			var prefab = new GameObject(animal.image);
			PlayerLoop.MakeAsset(prefab);
			prefab.AddComponent<BoxCollider2D>();
			prefab.AddComponent<DepthPositioner>();
			prefab.AddComponent<Animal>().normalStates = new List<string> { "idle", Animal.NORMAL_GO };
			// The catcher through which a tap finds the animal.
			prefab.AddComponent<AnimalCollideCatcher>().animal = prefab.GetComponent<Animal>();
			manager.animalList.Add(prefab);
		}

		Prefab("indicator", typeof(Indicator));
		Prefab("zzz", typeof(ZzzIndicator));
		Prefab("CraftPanel");
		Prefab("FlyingIcon", typeof(FlyingIcon));
		Prefab("HintPanel", typeof(RecipeHintPanel));
		Prefab("DecreasingIcon");
		Prefab("AnimNewIcon");
		Prefab("AnimNewTextMessage", typeof(AnimTextMessage));
		for (int hero = 1; hero <= 9; hero++)
			Prefab("Heroes/Hero" + hero);
	}

	static void Prefab(string path, params Type[] components)
	{
		var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		Resources.Register(path, go);
		foreach (var type in components)
			go.AddComponent(type);
	}
}
