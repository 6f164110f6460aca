/*
 * Builds a fishing log pane at runtime by cloning the existing Journal pane and grafting in parts
 * copied from the Inv, Map and Tools panes. MakeFishingLogPane adds a FishingLogItemManager to the
 * clone and hands it the journal manager's cursor and selectable settings, the list and
 * collectable grids, the text fields and the lock and unlock sounds. Entry and collectable
 * templates are converted by adding a new component, copying the old component's references over
 * and then destroying the old one. The finished pane is left inactive and inserted into the pane
 * list just before its last pane.
 */
using System;
using TeamCherry.Localization;
using UnityEngine;
using UnityEngine.UI;
using UObject = UnityEngine.Object;

namespace PharloomFishing;

public static class InventoryHelper
{
	/// <summary>
	/// Object name given to the cloned Equipment grid.
	/// </summary>
	public const string FishInventoryName = "PharloomFishing_Fish Inventory";

	/// <summary>
	/// Indices into the grids' selectables and nextPages arrays, used below to link the fish list
	/// and the collectable grid to each other.
	/// </summary>
	private const int SelectableLeft = 2;
	private const int SelectableRight = 3;

	/// <summary>
	/// Expects paneList to have children named Journal, Map, Inv/Equipment and Tools/Tool
	/// Group/Tool Description Panel, plus the named objects inside them; each Find result is used
	/// directly, so a missing child throws at that step.
	/// </summary>
	public static void MakeFishingLogPane(InventoryPaneList paneList)
	{
		GameObject enemyPaneObject = paneList.transform.Find("Journal").gameObject;
		// The clone is parented to the same pane list and inherits the journal's whole layout;
		// everything below edits only this copy, never the original Journal.
		GameObject fishingLogPaneObject = UObject.Instantiate(enemyPaneObject, paneList.transform);
		InventoryPane fishingLogPane = fishingLogPaneObject.GetComponent<InventoryPane>();
		fishingLogPane.displayName = new LocalisedString("UI", "PANE_FISHING_LOG");
		JournalItemManager journalItemManager = fishingLogPane.GetComponent<JournalItemManager>();
		FishingLogItemManager fishingLogItemManager = fishingLogPane.gameObject.AddComponent<FishingLogItemManager>();
		// The new manager reuses the journal manager's cursor and edge-selectable settings; they
		// must be read here, before journalItemManager is destroyed near the end.
		fishingLogItemManager.cursor = journalItemManager.cursor;
		fishingLogItemManager.cursorParentOverride = journalItemManager.cursorParentOverride;
		fishingLogItemManager.cursorPrefab = journalItemManager.cursorPrefab;
		fishingLogItemManager.defaultSelectables = journalItemManager.defaultSelectables;
		fishingLogItemManager.leftMostSelectables = journalItemManager.leftMostSelectables;
		fishingLogItemManager.rightMostSelectables = journalItemManager.rightMostSelectables;
		fishingLogItemManager.nameText = journalItemManager.nameText;
		fishingLogItemManager.logGrid = journalItemManager.itemList;
		fishingLogItemManager.controlText = fishingLogPane.transform.Find("Next Action/Text").GetComponent<TMProOld.TextMeshPro>();
		GameObject textCompletionObject = fishingLogPane.transform.Find("Text Completion").gameObject;
		GameObject textEncounteredObject = textCompletionObject.transform.Find("Text Encountered").gameObject;
		// The completion and encountered labels are reused as single texts for largest catch and
		// catch count: the block is shifted right and its Amount and Total children are removed.
		textCompletionObject.transform.SetLocalPositionX(12.62f);
		UObject.Destroy(textCompletionObject.transform.Find("Amount").gameObject);
		UObject.Destroy(textCompletionObject.transform.Find("Total").gameObject);
		UObject.Destroy(textEncounteredObject.transform.Find("Amount").gameObject);
		UObject.Destroy(textEncounteredObject.transform.Find("Total").gameObject);
		fishingLogItemManager.largestCaughtText = textCompletionObject.GetComponent<TMProOld.TextMeshPro>();
		fishingLogItemManager.numCaughtText = textEncounteredObject.GetComponent<TMProOld.TextMeshPro>();

		// Lock and unlock sounds borrow the Map pane's marker place and remove clips, played at a
		// fixed pitch of 1 and full volume.
		MapMarkerMenu mapMarkerMenu = paneList.transform.Find("Map").GetComponentInChildren<MapMarkerMenu>();
		fishingLogItemManager.lockAudioEvent = new AudioEvent
		{
			Clip = mapMarkerMenu.placeClip, PitchMin = 1f, PitchMax = 1f, Volume = 1f
		};
		fishingLogItemManager.unlockAudioEvent = new AudioEvent
		{
			Clip = mapMarkerMenu.removeClip, PitchMin = 1f, PitchMax = 1f, Volume = 1f
		};

		// A fresh PlayerDataTest replaces the one cloned from the journal, and the item manager
		// becomes the pane's availability provider.
		fishingLogPane.playerDataTest = new PlayerDataTest();
		fishingLogPane.availabilityProvider = fishingLogItemManager;

		// The journal's entry grid becomes the fish list, with a RowSplit of 2, 1.9-unit spacing
		// and its scroll view bounds moved and resized for the new column.
		GameObject fishListParentObject = fishingLogPane.transform.Find("Enemy List Parent").gameObject;
		var fishItemGrid = fishListParentObject.GetComponentInChildren<InventoryItemGrid>();
		fishItemGrid.RowSplit = 2;
		fishItemGrid.ItemOffset = new Vector2(1.9f, -1.9f);
		fishItemGrid.transform.SetLocalPositionX(-0.4f);
		fishItemGrid.itemManager = fishingLogItemManager;
		var fishScrollView = fishItemGrid.GetComponent<ScrollView>();
		fishScrollView.viewBounds.center = new Vector2(-5.3f, -7.7f);
		fishScrollView.viewBounds.extents = new Vector2(3.13f, 5.2f);

		// A copy of the inventory Equipment grid becomes the collectable grid; its ScrollView and
		// both dividers are removed and it is renamed to FishInventoryName.
		InventoryItemGrid fishingLogInventoryGrid =
			UObject.Instantiate(paneList.transform.Find("Inv/Equipment"), fishingLogPane.transform)
				.GetComponent<InventoryItemGrid>();
		UObject.Destroy(fishingLogInventoryGrid.GetComponent<ScrollView>());
		fishingLogInventoryGrid.gameObject.name = FishInventoryName;
		fishingLogInventoryGrid.RowSplit = 7;
		fishingLogInventoryGrid.ItemOffset = new Vector2(1.85f, -2f);
		fishingLogInventoryGrid.transform.SetLocalPosition2D(-3.14f, 2.3f);
		UObject.Destroy(fishingLogInventoryGrid.transform.Find("Consumables Divider").gameObject);
		UObject.Destroy(fishingLogInventoryGrid.transform.Find("Relics Divider").gameObject);
		fishingLogItemManager.collectableGrid = fishingLogInventoryGrid;

		// Cross-links the two grids: slot SelectableRight of the fish list, for both selection and
		// next page, points at the collectable grid, and slot SelectableLeft of the collectable
		// grid points back, so navigation can move between them. The manager's right-most
		// selectables are then replaced with the collectable grid.
		fishItemGrid.selectables[SelectableRight].Selectables = new InventoryItemSelectable[]
			{ fishingLogInventoryGrid };
		fishItemGrid.nextPages[SelectableRight].Selectables = new InventoryItemSelectable[]
			{ fishingLogInventoryGrid };
		fishingLogInventoryGrid.selectables[SelectableLeft].Selectables = new InventoryItemSelectable[]
			{ fishItemGrid };
		fishingLogInventoryGrid.nextPages[SelectableLeft].Selectables = new InventoryItemSelectable[]
			{ fishItemGrid };
		fishingLogItemManager.rightMostSelectables = new InventoryItemSelectable[]
			{ fishingLogInventoryGrid };

		// The Tools pane's description panel is cloned to show the selected fish; its name,
		// description, amount text, icon and layout group are handed to the manager, and the parts
		// not used here are destroyed.
		Transform toolDescriptionPanelTransform =
			paneList.transform.Find("Tools/Tool Group/Tool Description Panel");
		GameObject fishDescriptionPanel = UObject.Instantiate(toolDescriptionPanelTransform.gameObject,
			fishingLogPane.transform);
		fishDescriptionPanel.transform.SetLocalPositionX(1.2f); // Allow for navigation arrow space
		fishDescriptionPanel.GetComponentInChildren<RectTransform>().sizeDelta = new Vector2(6.5f, 8f);
		fishingLogItemManager.descriptionLayout = fishDescriptionPanel.GetComponentInChildren<VerticalLayoutGroup>();
		fishingLogItemManager.nameText =
			fishDescriptionPanel.transform.Find("Layout Stack/Text Name").GetComponent<TMProOld.TextMeshPro>();
		fishingLogItemManager.descriptionText =
			fishDescriptionPanel.transform.Find("Layout Stack/Text Desc").GetComponent<TMProOld.TextMeshPro>();
		fishingLogItemManager.rarityText =
			fishDescriptionPanel.transform.Find("Layout Stack/Icon Spacer/Text Amount").GetComponent<TMProOld.TextMeshPro>();
		fishingLogItemManager.descriptionSpriteRenderer =
			fishDescriptionPanel.transform.Find("Layout Stack/Icon Spacer/Tool Icon").GetComponent<SpriteRenderer>();
		fishingLogItemManager.descriptionText.fontSize = 5f;
		fishingLogItemManager.rarityText.GetComponent<TMProOld.TextContainer>().pivot = new Vector2(0.5f, 0.6f);
		fishingLogItemManager.rarityText.fontStyle = TMProOld.FontStyles.Bold;
		UObject.Destroy(fishDescriptionPanel.transform.Find("Divider").gameObject);
		UObject.Destroy(fishDescriptionPanel.transform.Find("Button Prompt").gameObject);
		UObject.Destroy(fishDescriptionPanel.transform.Find("Button Prompts").gameObject);
		UObject.Destroy(fishDescriptionPanel.transform.Find("Currency Counters").gameObject);
		UObject.Destroy(fishDescriptionPanel.transform.Find("Socket Unlock Desc Extra").gameObject);
		UObject.Destroy(fishDescriptionPanel.transform.Find("Unlocker Item Break Flash").gameObject);

		// The panel's own Text Completion is moved under the fish list parent and placed below the
		// list, where it serves as the manager's completion text.
		Transform completedTextOnItemPaneTransform = fishDescriptionPanel.transform.Find("Text Completion").transform;
		completedTextOnItemPaneTransform.transform.parent = fishListParentObject.transform;
		completedTextOnItemPaneTransform.transform.SetLocalPosition2D(-8f, -15.385f);

		fishingLogItemManager.completionText =
			completedTextOnItemPaneTransform.gameObject.GetComponent<TMProOld.TextMeshPro>();

		// The journal's entry template becomes the fish entry template: a FishingLogEntryItem is
		// added to the same GameObject and takes the journal entry's navigation, new dot, icon and
		// frame references before the journal component and its complete frame are destroyed.
		JournalEntryItem fishEntryTemplate =
			journalItemManager.templateItem;
		FishingLogEntryItem fishingLogEntryItem = fishEntryTemplate.gameObject.AddComponent<FishingLogEntryItem>();
		fishingLogItemManager.entryTemplate = fishingLogEntryItem;
		fishingLogEntryItem.FallbackSelectables = fishEntryTemplate.FallbackSelectables;
		fishingLogEntryItem.nextPages = fishEntryTemplate.nextPages;
		fishingLogEntryItem.newDot = fishEntryTemplate.newDot;
		fishingLogEntryItem.fishIcon = fishEntryTemplate.iconSprite;
		fishingLogEntryItem.emptyIcon = fishEntryTemplate.emptyIcon;
		fishingLogEntryItem.frame = fishEntryTemplate.standardFrame.GetComponent<SpriteRenderer>();
		fishingLogEntryItem.mask = fishingLogEntryItem.transform.Find("Mask").gameObject;
		UObject.Destroy(fishEntryTemplate.completeFrame);
		UObject.Destroy(fishEntryTemplate);

		// Same conversion for the collectable template inside the cloned grid: the new component
		// takes the old one's navigation, new dot (reused as lock indicator), sprite renderer and
		// amount text before the old component is destroyed.
		var fishCollectableTemplate =
			fishingLogInventoryGrid.transform.Find("Template Collectable Item")
				.GetComponent<InventoryItemCollectable>();
		var fishingLogCollectableItem =
			fishCollectableTemplate.gameObject.AddComponent<FishingLogCollectableItem>();
		fishingLogItemManager.collectableTemplate = fishingLogCollectableItem;
		fishingLogCollectableItem.GetComponent<BoxCollider2D>().size = new Vector2(1.3f, 1.3f);
		fishingLogCollectableItem.gameObject.SetActive(false); // Needs to be inactive for the first Awake call!
		fishingLogCollectableItem.FallbackSelectables = fishCollectableTemplate.FallbackSelectables;
		fishingLogCollectableItem.nextPages = fishCollectableTemplate.nextPages;
		fishingLogCollectableItem.lockIndicator = fishCollectableTemplate.newDot;

		// The new-dot object is re-skinned with the embedded lock_indicator sprite, tinted white,
		// nudged 0.06 units left and down, and starts hidden.
		SpriteRenderer lockIndicatorSpriteRenderer =
			fishingLogCollectableItem.lockIndicator.GetComponent<SpriteRenderer>();
		lockIndicatorSpriteRenderer.sprite =
			ResourceUtil.LoadEmbeddedSprite("lock_indicator", 100f, ResourceUtil.AssetType.UI);
		lockIndicatorSpriteRenderer.color = Color.white;
		Vector2 lockIndicatorPosition = fishingLogCollectableItem.lockIndicator.transform.localPosition;
		fishingLogCollectableItem.lockIndicator.transform.SetLocalPosition2D(
			lockIndicatorPosition.x - 0.06f, lockIndicatorPosition.y - 0.06f);
		fishingLogCollectableItem.lockIndicator.SetActive(false);
		fishingLogCollectableItem.fishIcon = fishCollectableTemplate.spriteRenderer;
		fishingLogCollectableItem.fishIcon.transform.SetScale2D(new Vector2(0.9f, 0.9f));
		// The empty icon is a fresh copy of the entry template's empty icon, parented to the
		// collectable template, so each template holds its own instance.
		fishingLogCollectableItem.emptyIcon =
			UObject.Instantiate(fishingLogEntryItem.emptyIcon, fishingLogCollectableItem.transform);
		fishingLogCollectableItem.weightText = fishCollectableTemplate.amountText;
		fishingLogCollectableItem.weightText.fontSize = 3.5f;

		// Old components go only after every reference to them has been copied; the journal
		// manager is destroyed last because its fields were read throughout. The leftover journal
		// text and sprite objects follow.
		UObject.Destroy(fishCollectableTemplate);
		UObject.Destroy(journalItemManager);
		UObject.Destroy(fishingLogPane.transform.Find("Text Desc").gameObject);
		UObject.Destroy(fishingLogPane.transform.Find("Text Name").gameObject);
		UObject.Destroy(fishingLogPane.transform.Find("Enemy Sprite").gameObject);
		UObject.Destroy(fishingLogPane.transform.Find("Notes Desc").gameObject);
		// Dividers, scroll arrows, gradients and light are moved and stretched around the narrower
		// list; the light is also dimmed to half alpha when it carries a fade group.
		Transform topDividerTransform = fishingLogPane.transform.Find("divider").transform;
		topDividerTransform.SetLocalPositionX(-4.56f);
		Transform bottomDividerTransform = fishingLogPane.transform.Find("divider (1)").transform;
		bottomDividerTransform.SetLocalPositionX(10.2f);
		Transform arrowUpTransform = fishingLogPane.transform.Find("Arrow Up").transform;
		arrowUpTransform.SetLocalPositionX(-6.73f);
		Transform arrowDownTransform = fishingLogPane.transform.Find("Arrow Down").transform;
		arrowDownTransform.SetLocalPositionX(-6.73f);
		Transform gradientTopTransform = fishingLogPane.transform.Find("Gradient Top").transform;
		gradientTopTransform.SetScaleX(10f);
		gradientTopTransform.SetLocalPositionX(-7.2f);
		Transform gradientBottomTransform = fishingLogPane.transform.Find("Gradient Bottom").transform;
		gradientBottomTransform.SetScaleX(10f);
		gradientBottomTransform.SetLocalPositionX(-7.2f);
		Transform lightTransform = fishingLogPane.transform.Find("Light").transform;
		lightTransform.SetLocalPosition2D(13.78f, -3.25f);
		lightTransform.SetScale2D(new Vector2(1.25f, 1f));
		var lightFadeGroup = lightTransform.GetComponent<TeamCherry.NestedFadeGroup.NestedFadeGroupSpriteRenderer>();
		if (lightFadeGroup is not null) lightFadeGroup.AlphaSelf = 0.5f;

		// The pane starts inactive and gets its own name and a list icon loaded from the embedded
		// UI sprites.
		fishingLogPane.gameObject.SetActive(false);
		fishingLogPane.gameObject.name = "Fishing Log";
		fishingLogPane.listIcon = ResourceUtil.LoadEmbeddedSprite("fishing_log_icon", 100f, ResourceUtil.AssetType.UI);

		// Add fishing log to pane list :3 
		Array.Resize(ref paneList.panes, paneList.panes.Length + 1);
		// Inserts before the last pane: with panes [A, B, C] the resize gives [A, B, C, null], C
		// is copied to the end giving [A, B, C, C], and the log overwrites index 2 to give [A, B,
		// Log, C]. Needs at least one existing pane.
		paneList.panes[paneList.panes.Length - 1] = paneList.panes[paneList.panes.Length - 2];
		paneList.panes[paneList.panes.Length - 2] = fishingLogPane;
	}
}
