/*
 * Sets up the game client. Start configures the frame rate, font, main camera and input event
 * system, then builds the canvas and menu; in dedicated mode it hands off to StartDedicated and
 * skips the update check. BuildWorld creates the grass, the physics-driven player with its name
 * tag, and then the city. BuildHud lays out the HUD, inventory and the other panels, and flushes
 * pending network work once all that UI exists. BuildHud depends on BuildWorld having run first,
 * because the inventory reads walkFrames and many fields are shared between these builders. Items
 * go into the first free bag slot, and AddItem reports false when the bag is full.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class GameBootstrap : MonoBehaviour {
	private GameObject hudPanel;
	private GameObject invPanel;

	private Transform player;

	private SpriteRenderer playerSr;

	private Rigidbody2D playerBody;

	private MeshRenderer nameMr;

	private const float FeetOffset = 0.49f;

	/// <summary>
	/// Jagged array of walk animation frames from CharacterArt.Build; frame [0][0] serves as the
	/// idle sprite for the player and the inventory portrait.
	/// </summary>
	private Sprite[][] walkFrames;

	private int facing;

	private float animTime;

	private JoystickUI joystick;

	private Font font;

	private Camera cam;

	/// <summary>
	/// Holds the camera's culling mask as it was at Start, before anything else changes it.
	/// </summary>
	private int worldMask;

	private Canvas canvasComp;

	private string playerName;

	/// <summary>
	/// Height of the top unsafe screen area, such as a notch, in canvas units; top-anchored
	/// controls are pushed down by this much.
	/// </summary>
	private float topInset;

	private Sprite shadowSprite;

	private Sprite buttonSprite;

	private Sprite squareSprite;

	private Sprite panelSprite;

	private Sprite slotSprite;

	private ScrollRect bagScroll;

	private Text bagCountText;

	private Image ghost;

	/// <summary>
	/// 5 columns times 20 rows gives 100, the same number of bag slots BuildInventory creates, and
	/// the grid's fixed column count is also 5.
	/// </summary>
	private const int BagColumns = 5;

	private const int BagRows = 20;

	private const float Speed = 4f;

	private const float PickupRadius = 0.9f;

	/// <summary>
	/// Bounds for the camera's orthographic size: a smaller size shows less world, so it is more
	/// zoomed in.
	/// </summary>
	private const float MinZoom = 2.5f;

	private const float MaxZoom = 14f;

	private GameObject interactBtn;

	private Text interactLabel;

	private Image fade;

	private bool inside;

	private bool transitioning;

	private bool barBuilt;

	private Transform currentHouse;

	private List<Transform> houses;

	private Vector2 returnFeet;

	private float outdoorZoom;

	private GameObject talkBtn;

	private GameObject dialogRoot;

	private GameObject shopRoot;

	private Text talkLabel;

	private Text dialogName;

	private Text dialogText;

	private Text dialogHint;

	private RectTransform dialogPanel;

	private SpriteRenderer npcSr;

	private Vector2 npcFeet;

	private bool dialogOpen;

	private bool dialogClosing;

	private bool lineDone;

	private bool shopOpen;

	private string[] dialogLines;

	private int lineIndex;

	private float typed;

	private Action dialogEnd;

	private const float TypeSpeed = 60f;

	private const float TalkRange = 2.2f;

	private RectTransform bigFill;

	private Image bigFillImg;

	private Text hpText;

	private SpriteRenderer hpBackSr;

	private SpriteRenderer hpFillSr;

	private const float BigBarInner = 544f;

	private const float SmallBarWidth = 0.8f;

	private const float PlayerScale = 1.2f;

	private const float AutoSaveInterval = 60f;

	private byte[] loginPayload;

	private Vector2? pendingSpawn;

	private GameObject adminPanelObj;

	private Transform adminContent;

	private Transform adminGrid;

	private Text adminStatus;

	private Sprite adminBtnSprite;

	private bool adminOpen;

	private GameObject adminOpenBtn;

	private bool adminAllowed;

	private GameObject cityRoot;

	private WorldData world;

	private Sprite[] wSprites;

	private Sprite barHouseSprite;

	private List<int>[] chunkObjs;

	private Color32[] tilePix;

	private int tileW;

	private byte[] wildBytes;

	private Color32[] groundBuf;

	public const float AttackCooldown = 0.8f;

	public const float AttackRange = 1.7f;

	private bool isDead;

	private GameObject deathRoot;

	private CanvasGroup deathGroup;

	private Text deathInfo;

	private GameObject chestBtn;

	private DeathChest nearChest;

	private GameObject lootRoot;

	private RectTransform lootContent;

	private Text lootTitle;

	private Text lootMsg;

	private DeathChest openChest;

	private Item selectedItem;

	private Text lootTimer;

	private Text lootDetail;

	private Button takeBtn;

	private Coroutine lootTimerRoutine;

	private GameObject infoPanel;

	private Text infoText;

	private Text totalsText;

	private Rarity adminRarity;

	private string pendingInventory;

	public const int MaxLevel = 1000000;

	public const float HealthPerLevel = 10f;

	public const float DamagePerLevel = 1f;

	private int playerXp;

	private RectTransform xpFill;

	private Text xpText;

	private Text levelText;

	private float xpShown;

	private float xpTarget;

	private const float XpBarInner = 544f;

	private Coroutine xpAnim;

	private Dictionary<string, LootTable> lootTables;

	private SpawnData spawnData;

	private bool spawnDataLoaded;

	private GameObject menuPanel;

	private GameObject loginPage;

	private GameObject registerPage;

	private InputField loginName;

	private InputField loginPass;

	private InputField regName;

	private InputField regPass;

	private InputField regPass2;

	private InputField ipField;

	private Toggle loginRemember;

	private Toggle regRemember;

	private Text menuStatus;

	private bool connecting;

	private bool usingSavedLogin;

	private string pendingHash;

	private bool pendingRemember;

	private Sprite menuFieldSprite;

	private Sprite menuCardSprite;

	private Sprite menuBtnSprite;

	private const string PrefName = "playerName";

	private const string PrefHash = "loginHash";

	private const string PrefRemember = "rememberLogin";

	private const ushort DefaultPort = 7777;

	private const string DefaultServerIp = "203.0.113.10";

	private const float RadarRange = 60f;

	private const float RadarSize = 260f;

	private RectTransform radarRoot;

	private Image radarMe;

	private Text radarText;

	private Sprite radarDotSprite;

	private const string DownloadPage = "https://updates.example";

	private const string DownloadBase = "https://updates.example/downloads/";

	private GameObject updatePanel;

	private GameObject updateLaterBtn;

	private Text updateText;

	private bool updating;

	private Text zoneBanner;

	private Coroutine bannerRoutine;

	private const int PackMin = 2;

	private const int PackMax = 7;

	private const float PackRespawn = 25f;

	private const float SpawnMaxDist = 60f;

	private Dictionary<string, MobDef> mobDefCache;

	private void Start()
	{
		Application.targetFrameRate = 60;
		font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
		cam = Camera.main;
		// Keeps the culling mask the camera had at startup.
		worldMask = cam.cullingMask;
		cam.orthographic = true;
		cam.orthographicSize = targetZoom;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = new Color(0.30f, 0.62f, 0.28f);
		// UI buttons and the joystick receive no pointer events without an EventSystem, so one is
		// created only if the scene lacks it.
		if (EventSystem.current == null)
		{
			new GameObject("EventSystem", typeof (EventSystem), typeof (StandaloneInputModule));
		}
		Transform canvas = BuildCanvas();
		BuildMenu(canvas);
		// A dedicated instance returns here, so it never runs the update check.
		if (WantsDedicated())
		{
			StartDedicated();
			return;
		}
		StartCoroutine(CheckForUpdate());
	}

	private Transform BuildCanvas()
	{
		GameObject gO = new GameObject("Canvas",
			typeof (Canvas),
			typeof (CanvasScaler),
			typeof (GraphicRaycaster));
		canvasComp = gO.GetComponent<Canvas>();
		canvasComp.renderMode = RenderMode.ScreenSpaceOverlay;
		var scaler = gO.GetComponent<CanvasScaler>();
		// The canvas scales against a 1080x1920 portrait layout; a match of 0.5 weighs width and
		// height equally, so all pixel sizes in the builders are reference units.
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.referenceResolution = new Vector2(1080f, 1920f);
		scaler.matchWidthOrHeight = 0.5f;
		return gO.transform;
	}

	private void BuildWorld()
	{
		Sprite sprite = MakeSquare(new Color(0.22f, 0.50f, 0.20f));
		// 400 small squares scattered randomly over a 100x100 area; sortingOrder -10 draws them
		// beneath everything else.
		for (int i = 0; i < 400; i++)
		{
			var sr = new GameObject("Tuft").AddComponent<SpriteRenderer>();
			sr.sprite = sprite;
			sr.sortingOrder = -10;
			sr.transform.position = new Vector3(UnityEngine.Random.Range(-50f, 50f), UnityEngine.Random.Range(-50f, 50f), 0f);
			sr.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.15f, 0.45f);
		}
		walkFrames = CharacterArt.Build();
		var srr = new GameObject("Player").AddComponent<SpriteRenderer>();
		srr.sprite = walkFrames[0][0];
		srr.sortingOrder = 5;
		srr.transform.localScale = Vector3.one * PlayerScale;
		player = srr.transform;
		playerSr = srr;
		// The player moves through a Rigidbody2D: zero gravity suits the top-down view, frozen
		// rotation keeps the sprite upright, and interpolation with continuous detection smooths
		// motion and prevents tunnelling.
		playerBody = srr.gameObject.AddComponent<Rigidbody2D>();
		playerBody.gravityScale = 0f;
		playerBody.freezeRotation = true;
		playerBody.interpolation = RigidbodyInterpolation2D.Interpolate;
		playerBody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		// The collider is a thin box shifted 0.3 below the centre, so only the feet collide and
		// the upper body can overlap objects drawn behind it.
		BoxCollider2D boxCollider2D = srr.gameObject.AddComponent<BoxCollider2D>();
		boxCollider2D.size = new Vector2(0.4f, 0.22f);
		boxCollider2D.offset = new Vector2(0f, -0.3f);
		var textMesh = new GameObject("NameTag").AddComponent<TextMesh>();
		textMesh.transform.SetParent(player, false);
		textMesh.transform.localPosition = new Vector3(0f, 0.75f, 0f);
		// Dividing by PlayerScale cancels the parent's scale: 1.2 times 1/1.2 gives a tag at scale
		// 1.
		textMesh.transform.localScale = Vector3.one / PlayerScale;
		textMesh.text = playerName;
		textMesh.font = font;
		// A large font size with a small character size keeps the world-space text sharp without
		// making it huge.
		textMesh.fontSize = 64;
		textMesh.characterSize = 0.05f;
		textMesh.anchor = TextAnchor.LowerCenter;
		textMesh.alignment = TextAlignment.Center;
		textMesh.color = Color.white;
		MeshRenderer meshRenderer = textMesh.GetComponent<MeshRenderer>();
		// The font's own material supplies its glyph texture; sortingOrder 10 draws the tag above
		// the player, which is at 5.
		meshRenderer.sharedMaterial = font.material;
		meshRenderer.sortingOrder = 10;
		nameMr = meshRenderer;
		MapObjects.Prepare();
		BuildCity();
	}

	private void SpawnWorldItem(Item item, Vector2 pos)
	{
		var sr = new GameObject("Item_" + item.name).AddComponent<SpriteRenderer>();
		sr.sprite = item.IconSprite(squareSprite);
		sr.color = item.TintColor;
		sr.sortingOrder = 1;
		sr.transform.position = pos;
		// Items that have art use a scale of 0.9, the PickupRadius value, and items without art
		// use 0.5.
		sr.transform.localScale = Vector3.one * ((!item.HasArt) ? 0.5f : PickupRadius);
		// Registers the sprite with its item so the world item can be found and removed again
		// later.
		worldItems.Add(new WorldItem
		{
			t = sr.transform,
			item = item
		});
	}

	private void BuildHud(Transform canvas)
	{
		hudPanel = new GameObject("HUD", typeof (RectTransform));
		Stretch(hudPanel.GetComponent<RectTransform>());
		hudPanel.transform.SetParent(canvas, false);
		// These sprites must exist before MakeGlassButton or any of the Build*UI calls, which all
		// read them from fields.
		shadowSprite = MakeShadow();
		squareSprite = MakeSquare(Color.white);
		buttonSprite = MakeGlassDisc(128, 0.16f, 0.4f);
		panelSprite = MakeGlassRect(256, 72f, 0.1f, 0.35f);
		slotSprite = MakeGlassRect(96, 26f, 0.12f, 0.45f);
		Sprite sprite = MakeGlassDisc(256, 0.1f, 0.25f);
		Sprite sprite2 = MakeGlassDisc(192, 0.22f, 0.55f);
		// Converts the unsafe top strip from pixels to canvas units. For example, with a 2400 px
		// screen, a safe area ending at 2300 and a scale factor of 2, this gives (2400 - 2300) / 2
		// = 50.
		topInset = ((float)Screen.height - Screen.safeArea.yMax) / (float)canvasComp.scaleFactor;
		RectTransform rectTransform = MakeRect("JoystickBase", hudPanel.transform, new Vector2(0.5f, 0f), new Vector2(340f, 340f), new Vector2(0f, 280f));
		// A clear Image on the base still acts as a raycast target, so the whole 340x340 square
		// picks up touches for the joystick.
		rectTransform.gameObject.AddComponent<Image>().color = Color.clear;
		AddImage(rectTransform, "Shadow", shadowSprite, Color.white, new Vector2(340f * 1.15f, 340f * 1.15f), new Vector2(0f, -14f));
		AddImage(rectTransform, "Glass", sprite, glassTint, new Vector2(340f, 340f));
		RectTransform rectTransform2 = MakeRect("Knob", rectTransform, new Vector2(0.5f, 0.5f), new Vector2(150f, 150f), Vector2.zero);
		AddImage(rectTransform2, "Shadow", shadowSprite, Color.white, new Vector2(172f, 172f), new Vector2(0f, -8f));
		AddImage(rectTransform2, "Glass", sprite2, glassTint, new Vector2(150f, 150f));
		joystick = rectTransform.gameObject.AddComponent<JoystickUI>();
		joystick.knob = rectTransform2;
		joystick.radius = 95f;
		// The plus sign is built from a horizontal and a vertical bar; the zoom-out button 160
		// units lower gets only the horizontal bar, giving a minus.
		RectTransform rectTransform3 = MakeGlassButton(hudPanel.transform, "ZoomIn", new Vector2(1f, 1f), new Vector2(-50f, -(70f + topInset)), 130f, ZoomIn);
		AddImage(rectTransform3, "BarH", squareSprite, symbolColor, new Vector2(54f, 9f));
		AddImage(rectTransform3, "BarV", squareSprite, symbolColor, new Vector2(9f, 54f));
		RectTransform rectTransform4 = MakeGlassButton(hudPanel.transform, "ZoomOut", new Vector2(1f, 1f), new Vector2(-50f, -(70f + topInset + 160f)), 130f, ZoomOut);
		AddImage(rectTransform4, "BarH", squareSprite, symbolColor, new Vector2(54f, 9f));
		// The bag icon is assembled from four rectangles: a body and a three-part handle.
		RectTransform rectTransform5 = MakeGlassButton(hudPanel.transform, "InventoryButton", new Vector2(1f, 0f), new Vector2(-50f, 300f), 130f, OpenInventory);
		AddImage(rectTransform5, "Body", squareSprite, symbolColor, new Vector2(54f, 40f), new Vector2(0f, -8f));
		AddImage(rectTransform5, "HandleTop", squareSprite, symbolColor, new Vector2(26f, 6f), new Vector2(0f, 24f));
		AddImage(rectTransform5, "HandleL", squareSprite, symbolColor, new Vector2(6f, 14f), new Vector2(-10f, 17f));
		AddImage(rectTransform5, "HandleR", squareSprite, symbolColor, new Vector2(6f, 14f), new Vector2(10f, 17f));
		BuildInventory(canvas);
		BuildInteractUI(canvas);
		BuildDialogUI(canvas);
		BuildHealthUI();
		BuildAdminUI(canvas);
		BuildLootUI(canvas);
		// The chest button sits above the interact button and is shown by ChestButtonGuard while
		// the player stands by a chest.
		chestBtn = MakePill(hudPanel.transform, "ChestBtn", "Kiste öffnen", new Vector2(0.5f, 0f), new Vector2(380f, 120f), new Vector2(0f, 800f), OpenLoot).gameObject;
		chestBtn.SetActive(false);
		BuildRadar();
		// Runs last, once every panel it might touch has been built.
		FlushPendingNet();
	}

	private RectTransform MakeGlassButton(Transform parent, string name, Vector2 anchor, Vector2 pos, float size, UnityEngine.Events.UnityAction onClick)
	{
		RectTransform rectTransform = MakeRect(name, parent, anchor, new Vector2(size, size), pos);
		// A clear root Image makes the full square clickable, while the Glass image is the target
		// graphic, so only the glass is tinted on highlight and press.
		rectTransform.gameObject.AddComponent<Image>().color = Color.clear;
		// The shadow is 15% larger than the button and shifted down by 6% of its size; for a 130
		// button that is about 7.8 units.
		AddImage(rectTransform, "Shadow", shadowSprite, Color.white, new Vector2(size * 1.15f, size * 1.15f), new Vector2(0f, (0f - size) * 0.06f));
		Image image = AddImage(rectTransform, "Glass", buttonSprite, glassTint, new Vector2(size, size));
		Button button = rectTransform.gameObject.AddComponent<Button>();
		button.targetGraphic = image;
		ColorBlock colors = button.colors;
		colors.highlightedColor = Color.white;
		colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
		colors.fadeDuration = 0.08f;
		button.colors = colors;
		button.onClick.AddListener(onClick);
		return rectTransform;
	}

	private void ZoomIn()
	{
		// ZoomIn and ZoomOut multiply by 0.8 and 1.25, which undo each other: 10 becomes 8 and
		// then 10 again. At the limits the clamp breaks this, since 2.5 times 0.8 = 2 is held at
		// 2.5.
		targetZoom = Mathf.Clamp(targetZoom * 0.8f, MinZoom, MaxZoom);
	}

	private void ZoomOut()
	{
		targetZoom = Mathf.Clamp(targetZoom * 1.25f, MinZoom, MaxZoom);
	}

	private void BuildInventory(Transform canvas)
	{
		invPanel = new GameObject("Inventory", typeof (RectTransform));
		RectTransform component = invPanel.GetComponent<RectTransform>();
		component.SetParent(canvas, false);
		Stretch(component);
		// A full-screen dimmed button behind the panel closes the inventory when tapped outside
		// it; transition None stops it from tinting when pressed.
		RectTransform rt = new GameObject("Dim", typeof (RectTransform), typeof (Image), typeof (Button)).GetComponent<RectTransform>();
		rt.SetParent(component, false);
		Stretch(rt);
		rt.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);
		Button button = rt.GetComponent<Button>();
		button.transition = Selectable.Transition.None;
		button.onClick.AddListener(CloseInventory);
		RectTransform rt2 = new GameObject("Panel", typeof (RectTransform), typeof (Image)).GetComponent<RectTransform>();
		rt2.SetParent(component, false);
		rt2.anchorMin = Vector2.zero;
		rt2.anchorMax = Vector2.one;
		// The panel keeps a 40-unit margin at the sides and 90 at the bottom; the top margin also
		// adds topInset so the close button stays clear of a notch.
		rt2.offsetMin = new Vector2(40f, 90f);
		rt2.offsetMax = new Vector2(-40f, -(90f + topInset));
		Image image = rt2.GetComponent<Image>();
		image.sprite = panelSprite;
		image.type = Image.Type.Sliced;
		image.color = new Color(0.92f, 0.97f, 1f, 0.3f);
		Text text = MakeText(rt2, playerName, 56, Color.white, TextAnchor.MiddleCenter);
		Place(text.rectTransform, new Vector2(0.5f, 1f), new Vector2(600f, 100f), new Vector2(0f, -35f));
		RectTransform rectTransform = MakeGlassButton(rt2, "Close", new Vector2(1f, 1f), new Vector2(-30f, -25f), 100f, CloseInventory);
		Image image2 = AddImage(rectTransform, "X1", squareSprite, symbolColor, new Vector2(46f, 7f));
		Image image3 = AddImage(rectTransform, "X2", squareSprite, symbolColor, new Vector2(46f, 7f));
		image2.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
		image3.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -45f);
		string[] equipHints = new string[4] { "Helm", "Brust", "Hose", "Schuhe" };
		ItemKind[] equipKinds = new ItemKind[4] { ItemKind.Helm, ItemKind.Brust, ItemKind.Hose, ItemKind.Schuhe };
		// Four rows 140 apart starting at y -150. The left column holds the armour slots; on the
		// right, row 0 holds the weapon slot and rows 1 to 3 each hold a Spezial slot.
		for (int k = 0; k < 4; k++)
		{
			float y = (float)(-150 - k * 140);
			MakeEquipSlot(rt2, new Vector2(0f, 1f), new Vector2(50f, y), equipHints[k], equipKinds[k]);
			if (k == 0)
				MakeEquipSlot(rt2, new Vector2(1f, 1f), new Vector2(-50f, y), "Waffe", ItemKind.Waffe);
			else
				MakeEquipSlot(rt2, new Vector2(1f, 1f), new Vector2(-50f, y), "Spezial", ItemKind.Spezial);
		}
		RectTransform rt3 = MakeRect("Character", rt2, new Vector2(0.5f, 1f), new Vector2(300f, 520f), new Vector2(0f, -150f));
		AddImage(rt3, "Character", walkFrames[0][0], Color.white, new Vector2(352f, 352f), new Vector2(0f, 50f));
		Text header = MakeText(rt3, "INVENTAR", 44, Color.white, TextAnchor.MiddleCenter);
		Place(header.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(400f, 60f), new Vector2(0f, -215f));
		// The backpack header hugs its left edge, the item count hugs its right edge.
		Text text2 = MakeText(rt2, "RUCKSACK", 40, Color.white, TextAnchor.MiddleLeft);
		Place(text2.rectTransform, new Vector2(0f, 1f), new Vector2(500f, 60f), new Vector2(60f, -715f));
		bagCountText = MakeText(rt2, "", 36, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleRight);
		Place(bagCountText.rectTransform, new Vector2(1f, 1f), new Vector2(300f, 60f), new Vector2(-60f, -715f));
		RectTransform rectTransform2 = new GameObject("Scroll", typeof (RectTransform)).GetComponent<RectTransform>();
		rectTransform2.SetParent(rt2, false);
		rectTransform2.anchorMin = Vector2.zero;
		rectTransform2.anchorMax = Vector2.one;
		rectTransform2.offsetMin = new Vector2(30f, 30f);
		// The scroll area stops 800 units below the top of the panel, leaving room for the
		// equipment slots and for the headers at -715.
		rectTransform2.offsetMax = new Vector2(-30f, -800f);
		// RectMask2D clips the slots to the viewport; the clear Image gives it a raycast surface
		// so drags on empty space still scroll.
		RectTransform component2 = new GameObject("Viewport", typeof (RectTransform), typeof (RectMask2D), typeof (Image)).GetComponent<RectTransform>();
		component2.SetParent(rectTransform2, false);
		Stretch(component2);
		component2.GetComponent<Image>().color = Color.clear;
		RectTransform component3 = new GameObject("Content", typeof (RectTransform), typeof (GridLayoutGroup), typeof (ContentSizeFitter)).GetComponent<RectTransform>();
		component3.SetParent(component2, false);
		component3.anchorMin = new Vector2(0f, 1f);
		component3.anchorMax = new Vector2(1f, 1f);
		// Anchored across the top with a top pivot, the content grows downward while the fitter
		// sets its height from the grid's preferred size.
		component3.pivot = new Vector2(0.5f, 1f);
		component3.sizeDelta = Vector2.zero;
		component3.anchoredPosition = Vector2.zero;
		GridLayoutGroup grid = component3.GetComponent<GridLayoutGroup>();
		// Five 160-unit cells with 16-unit gaps give a width of 5*160 + 4*16 = 864. For 100 slots
		// that makes 20 rows, and a height of 40 padding + 20*160 + 19*16 = 3544.
		grid.cellSize = new Vector2(160f, 160f);
		grid.spacing = new Vector2(16f, 16f);
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = 5;
		grid.childAlignment = TextAnchor.UpperCenter;
		grid.padding = new RectOffset(0, 0, 10, 30);
		component3.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		// bagScroll is assigned before the slot loop below, since each bag slot stores it.
		bagScroll = rectTransform2.gameObject.AddComponent<ScrollRect>();
		bagScroll.viewport = component2;
		bagScroll.content = component3;
		bagScroll.horizontal = false;
		bagScroll.vertical = true;
		bagScroll.movementType = ScrollRect.MovementType.Clamped;
		bagScroll.scrollSensitivity = 40f;
		// Creates exactly 100 slots; the number of slots is the bag's capacity for AddItem.
		for (int i = 0; i < 100; i++)
		{
			bagSlots.Add(MakeBagSlot(component3));
		}
		UpdateBagCount();
		BuildInfoUI(invPanel.transform);
		// The inventory is built fully and then hidden until OpenInventory is called.
		invPanel.SetActive(false);
	}

	private void MakeEquipSlot(Transform parent, Vector2 anchor, Vector2 pos, string hint, ItemKind accepts)
	{
		RectTransform rectTransform = MakeRect("EquipSlot", parent, anchor, new Vector2(120f, 120f), pos);
		Image image = rectTransform.gameObject.AddComponent<Image>();
		image.sprite = slotSprite;
		image.type = Image.Type.Sliced;
		image.color = new Color(0.92f, 0.97f, 1f, 0.8f);
		// An equipment slot records which ItemKind it accepts and a hint label; bag slots leave
		// these at their defaults.
		InvSlot invSlot = new InvSlot
		{
			isEquip = true,
			accepts = accepts,
			hint = hint
		};
		invSlot.icon = AddImage(rectTransform, "Icon", squareSprite, Color.white, new Vector2(64f, 64f), new Vector2(0f, 14f));
		invSlot.label = MakeText(rectTransform, "", 22, Color.white, TextAnchor.MiddleCenter);
		Stretch(invSlot.label.rectTransform, 6f);
		invSlot.Refresh();
		equipSlots.Add(invSlot);
		SlotUI sl = rectTransform.gameObject.AddComponent<SlotUI>();
		sl.owner = this;
		sl.slot = invSlot;
		// Equipment slots sit outside the scroll view, so they get no scroll reference, unlike bag
		// slots.
		sl.scroll = null;
	}

	private InvSlot MakeBagSlot(Transform parent)
	{
		RectTransform rectTransform = new GameObject("Slot", typeof (RectTransform)).GetComponent<RectTransform>();
		rectTransform.SetParent(parent, false);
		Image image = rectTransform.gameObject.AddComponent<Image>();
		image.sprite = slotSprite;
		image.type = Image.Type.Sliced;
		image.color = new Color(0.92f, 0.97f, 1f, 0.8f);
		InvSlot invSlot = new InvSlot();
		invSlot.icon = AddImage(rectTransform, "Icon", squareSprite, Color.white, new Vector2(84f, 84f), new Vector2(0f, 14f));
		invSlot.label = MakeText(rectTransform, "", 24, Color.white, TextAnchor.LowerCenter);
		Stretch(invSlot.label.rectTransform, 8f);
		// Refresh is called with the slot still empty so the icon and label start in their empty
		// state.
		invSlot.Refresh();
		SlotUI sl = rectTransform.gameObject.AddComponent<SlotUI>();
		sl.owner = this;
		sl.slot = invSlot;
		// Each bag slot is handed the bag's ScrollRect.
		sl.scroll = bagScroll;
		return invSlot;
	}

	public bool AddItem(Item item)
	{
		// Searches the slots in creation order and fills the first empty one. For example, if
		// slots 0 and 1 are full, the item goes into slot 2 and the count label is updated.
		foreach (InvSlot bagSlot in bagSlots)
		{
			if (bagSlot.item == null)
			{
				bagSlot.item = item;
				bagSlot.Refresh();
				UpdateBagCount();
				return true;
			}
		}
		// Every slot is occupied: the item is not stored anywhere, and the caller has to handle
		// the false result.
		return false;
	}

	public bool AddItem(string itemName, Color color, ItemKind kind)
	{
		// Wraps the name, colour and kind in a new Item and goes through the same first-free-slot
		// search.
		return AddItem(new Item
		{
			name = itemName,
			color = color,
			kind = kind
		});
	}
}
