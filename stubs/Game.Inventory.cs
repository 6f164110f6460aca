/*
 * Stand-in for the game's inventory panes, item grids, item managers and map parts that the mod
 * builds on: selection and navigation over grids, pane start events, the map's pins and legend.
 * What a pane or the map shows is kept in its text components; nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TeamCherry.Localization;
using TMProOld;
using UnityEngine;
using UnityEngine.UI;

public enum SelectionDirection { Up, Down, Left, Right }

public interface IInventoryPaneAvailabilityProvider
{
    bool IsAvailable();
}

[Serializable]
public class PlayerDataTest
{
    public string boolName;
    public bool IsFulfilled => string.IsNullOrEmpty(boolName) || PlayerData.instance.GetBool(boolName);
}

public class InventoryPaneBase : MonoBehaviour
{
    public event Action OnPaneStart;
    public void PaneStart() => OnPaneStart?.Invoke();
}

public class InventoryPane : InventoryPaneBase
{
    public LocalisedString displayName;
    public PlayerDataTest playerDataTest = new();
    public IInventoryPaneAvailabilityProvider availabilityProvider;
    public Sprite listIcon;

    public bool IsAvailable => playerDataTest.IsFulfilled && (availabilityProvider?.IsAvailable() ?? true);
}

public class InventoryPaneList : MonoBehaviour
{
    public InventoryPane[] panes = Array.Empty<InventoryPane>();
    public InventoryPane Current { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    /// <summary>Opens the pane of that object name or display name, if it is available.</summary>
    public void Show(string paneName)
    {
        var pane = panes.FirstOrDefault(p => p.name == paneName || p.displayName.ToString() == paneName);
        if (!pane || !pane.IsAvailable)
        {
            Debug.Log($"Pane not available: {paneName}");
            return;
        }
        foreach (var p in panes) p.gameObject.SetActive(p == pane);
        Current = pane;
        pane.PaneStart();
        var manager = pane.GetComponent<InventoryItemManager>();
        if (manager)
            manager.SetSelected(manager.CurrentSelected ? manager.CurrentSelected : manager.defaultSelectables.FirstOrDefault()
                                ?? pane.GetComponentsInChildren<InventoryItemGrid>().Select(g => g.GetFirst()).FirstOrDefault(i => i));
        Print();
    }

    /// <summary>Writes what the open pane shows: its grids' items, the selection and its texts.</summary>
    public void Print()
    {
        if (!Current) return;
        Debug.Log($"Pane: {Current.displayName} ({string.Join(", ", panes.Where(p => p.IsAvailable).Select(p => p.displayName.ToString()))})");
        foreach (var grid in Current.GetComponentsInChildren<InventoryItemGrid>())
        {
            var items = grid.Items.Where(i => i.gameObject.activeInHierarchy).ToList();
            var named = items.Select(i => i.DisplayName).Where(n => n.Length > 0).ToList();
            Debug.Log($"  {grid.name}: [{string.Join(", ", named)}] +{items.Count - named.Count} empty");
        }
        var manager = Current.GetComponent<InventoryItemManager>();
        if (manager && manager.CurrentSelected) Debug.Log($"  Selected: {manager.CurrentSelected.name}");
        foreach (var text in Current.GetComponentsInChildren<TextMeshPro>().Where(t => t.text.Length > 0))
            Debug.Log($"  {text.name}: {text.text}");
    }
}

[Serializable]
public class SelectableList
{
    public InventoryItemSelectable[] Selectables = Array.Empty<InventoryItemSelectable>();
    public static SelectableList[] ForEachDirection() => Enumerable.Range(0, 4).Select(_ => new SelectableList()).ToArray();
}

public class InventoryItemSelectable : MonoBehaviour
{
    public SelectableList[] FallbackSelectables = SelectableList.ForEachDirection();
    public SelectableList[] nextPages = SelectableList.ForEachDirection();
    internal InventoryItemGrid parentGrid;

    public virtual string DisplayName => name;
    public virtual string Description => string.Empty;

    /// <summary>The neighbour in the grid, else the first active fallback in that direction.</summary>
    public virtual InventoryItemSelectable GetNextSelectable(SelectionDirection direction) =>
        (parentGrid ? parentGrid.Neighbour(this, direction) : null)
        ?? FallbackSelectables[(int)direction].Selectables.FirstOrDefault(s => s && s.gameObject.activeInHierarchy);
}

public class InventoryItemUpdateable : InventoryItemSelectable
{
    public GameObject newDot;
    public bool isNew;

    public virtual Color? CursorColor => null;
    public virtual bool IsSeen { get; set; }

    public virtual void Awake() { }

    public void UpdateDisplay()
    {
        if (newDot) newDot.SetActive(isNew && !IsSeen);
    }
}

public class InventoryItemCollectable : InventoryItemUpdateable
{
    public SpriteRenderer spriteRenderer;
    public TextMeshPro amountText;
}

public class JournalEntryItem : InventoryItemUpdateable
{
    public SpriteRenderer iconSprite;
    public GameObject emptyIcon, standardFrame, completeFrame;
}

public class ScrollView : MonoBehaviour
{
    public Bounds viewBounds;
}

public class InventoryItemGrid : InventoryItemSelectable
{
    [Serializable]
    public class GridSection
    {
        public List<InventoryItemSelectable> Items = new();
    }

    public int RowSplit = 1;
    public Vector2 ItemOffset;
    public InventoryItemManager itemManager;
    public SelectableList[] selectables = SelectableList.ForEachDirection();
    private readonly List<InventoryItemSelectable> _items = new();

    /// <summary>Lays the sections' items out in rows of RowSplit from the grid's origin.</summary>
    public void Setup(List<GridSection> sections)
    {
        _items.Clear();
        _items.AddRange(sections.SelectMany(s => s.Items));
        for (var i = 0; i < _items.Count; i++)
        {
            _items[i].parentGrid = this;
            _items[i].transform.localPosition = new Vector3(i % RowSplit * ItemOffset.x, i / RowSplit * ItemOffset.y, 0f);
        }
    }

    public IReadOnlyList<InventoryItemSelectable> Items => _items;
    public InventoryItemSelectable GetFirst() => _items.FirstOrDefault();
    public InventoryItemSelectable GetLast() => _items.LastOrDefault();

    internal InventoryItemSelectable Neighbour(InventoryItemSelectable item, SelectionDirection direction)
    {
        int i = _items.IndexOf(item), column = i % RowSplit;
        int next = direction switch
        {
            SelectionDirection.Up => i - RowSplit,
            SelectionDirection.Down => i + RowSplit,
            SelectionDirection.Left => column > 0 ? i - 1 : -1,
            _ => column < RowSplit - 1 ? i + 1 : -1,
        };
        if (i >= 0 && next >= 0 && next < _items.Count) return _items[next];
        return selectables[(int)direction].Selectables.FirstOrDefault(s => s && s.gameObject.activeInHierarchy);
    }

    /// <summary>Selecting the grid itself selects its first item.</summary>
    public override InventoryItemSelectable GetNextSelectable(SelectionDirection direction) => GetFirst();

    public void ScrollTo(InventoryItemSelectable item, bool isInstant) { }
}

public class InventoryItemManager : MonoBehaviour
{
    public GameObject cursor, cursorPrefab;
    public Transform cursorParentOverride;
    public InventoryItemSelectable[] defaultSelectables = Array.Empty<InventoryItemSelectable>();
    public InventoryItemSelectable[] leftMostSelectables = Array.Empty<InventoryItemSelectable>();
    public InventoryItemSelectable[] rightMostSelectables = Array.Empty<InventoryItemSelectable>();
    public TextMeshPro nameText, descriptionText;
    public VerticalLayoutGroup descriptionLayout;

    public InventoryItemSelectable CurrentSelected { get; private set; }
    public bool IsActionsBlocked { get; set; }

    public virtual void Awake() { }

    public virtual void SetDisplay(GameObject selectedGameObject)
    {
        if (nameText) nameText.text = string.Empty;
        if (descriptionText) descriptionText.text = string.Empty;
    }

    public virtual void SetDisplay(InventoryItemSelectable selectable)
    {
        if (nameText) nameText.text = selectable.DisplayName;
        if (descriptionText) descriptionText.text = selectable.Description;
    }

    public virtual void InstantScroll() { }
    public virtual bool SubmitButtonSelected() => false;

    /// <summary>Selects the item (a grid selects its first item) and shows its texts.</summary>
    public void SetSelected(InventoryItemSelectable selectable)
    {
        if (selectable is InventoryItemGrid grid) selectable = grid.GetFirst();
        if (!selectable) return;
        CurrentSelected = selectable;
        if (selectable is InventoryItemUpdateable u && u.isNew) u.IsSeen = true;
        SetDisplay(selectable);
        InstantScroll();
    }

    /// <summary>The player moves the selection in a direction.</summary>
    public void MoveSelection(SelectionDirection direction)
    {
        var next = CurrentSelected ? CurrentSelected.GetNextSelectable(direction) : defaultSelectables.FirstOrDefault();
        if (!next) return;
        SetSelected(next);
        PlayMoveSound();
    }

    public void PlayMoveSound() => Debug.Log("Sound: ui_change_selection");
}

public class JournalItemManager : InventoryItemManager
{
    public InventoryItemGrid itemList;
    public JournalEntryItem templateItem;
}

public class MapMarkerMenu : MonoBehaviour
{
    public AudioClip placeClip, removeClip;
}

public class SetTextMeshProGameText : MonoBehaviour
{
    public LocalisedString Text;
    private void Start() => GetComponent<TextMeshPro>().text = Text;
}

public class DeactivateIfPlayerdataFalse : MonoBehaviour
{
    public string boolName;
    private void Start() => Evaluate();

    public void Evaluate()
    {
        if (!PlayerData.instance.GetBool(boolName)) gameObject.SetActive(false);
    }
}

public static class GameMapPinLayout
{
    public interface IEvaluateHook
    {
        void ForceEvaluate();
    }

    /// <summary>Shows a pin or legend key, then lets its gates hide it again; tells whether it shows.</summary>
    public static bool Evaluate(GameObject item)
    {
        item.SetActive(true);
        item.GetComponent<DeactivateIfPlayerdataFalse>()?.Evaluate();
        foreach (var hook in item.GetComponents<IEvaluateHook>()) hook.ForceEvaluate();
        return item.activeSelf;
    }
}

public class GameMapScene : MonoBehaviour { }

public class MapPin : MonoBehaviour
{
    public GameMapScene parentScene;
}

public class GameMap : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    /// <summary>Lays out the map's pins (each pin's hooks decide whether it shows) and writes them.</summary>
    public void PrintPins()
    {
        foreach (var pin in GetComponentsInChildren<MapPin>(true))
        {
            bool shown = GameMapPinLayout.Evaluate(pin.gameObject);
            Debug.Log($"Map pin: {pin.name} in {pin.parentScene.name} at {pin.transform.localPosition}: {(shown ? "shown" : "hidden")}");
        }
    }
}

public class InventoryMapManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    /// <summary>Evaluates the legend's keys and writes each one with whether it shows.</summary>
    public void PrintKeys()
    {
        foreach (Transform key in transform.Find("Map Key/Keys"))
        {
            bool shown = GameMapPinLayout.Evaluate(key.gameObject);
            var text = key.GetComponentInChildren<SetTextMeshProGameText>();
            Debug.Log($"Map key: {(text ? text.Text.ToString() : key.name)}: {(shown ? "shown" : "hidden")}");
        }
    }
}
