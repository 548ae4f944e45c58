/*
 * Stand-in for the game's screen (not the game): the inventory window with its grids, the HUD
 * with its hotbar, the centre messages, the text box, chat, menu and console visibility, and the
 * localization. The start builds these objects, as the game's scene would. Methods that the plugin
 * patches have one overload each and are kept from inlining.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private RectTransform m_player;
    private InventoryGrid m_playerGrid;
    private InventoryGrid m_containerGrid;
    private Container m_currentContainer;
    private bool m_visible;

    private void Awake() => instance = this;

    /// <summary>
    /// Hands in the parts the scene holds.
    /// </summary>
    public void Setup(RectTransform player, InventoryGrid playerGrid, InventoryGrid containerGrid)
    {
        m_player = player;
        m_playerGrid = playerGrid;
        m_containerGrid = containerGrid;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        if (container != null)
            container.SetInUse(true);
        m_containerGrid.gameObject.SetActive(container != null);
    }

    public void Hide()
    {
        if (m_currentContainer != null)
            m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        m_visible = false;
    }

    /// <summary>
    /// The player panel is as tall as the rows the grid shows.
    /// </summary>
    public void SetInventorySize(int rows) =>
        m_player.sizeDelta = new Vector2(m_player.sizeDelta.x, rows * m_playerGrid.m_elementSpace + 2f * m_playerGrid.m_elementSpace / 5f);

    private void LateUpdate()
    {
        if (!m_visible || Player.m_localPlayer == null)
            return;
        m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory(), Player.m_localPlayer, null);
        if (m_currentContainer != null)
            m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, null);
    }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    private int m_width;
    private int m_height;
    private Inventory m_inventory;
    private List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    /// <summary>
    /// Rebuilds the elements row by row when the inventory's size differs from the built one,
    /// then shows each slot's icon and count.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int w = m_inventory.GetWidth(), h = m_inventory.GetHeight();
        if (m_width != w || m_height != h)
        {
            foreach (InventoryElement e in m_elements)
                Destroy(e.gameObject);
            m_elements.Clear();
            m_width = w;
            m_height = h;
            m_gridRoot.sizeDelta = new Vector2(w * m_elementSpace, h * m_elementSpace);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    GameObject go = Instantiate(m_elementPrefab, m_gridRoot);
                    go.name = "slot " + x + "," + y;
                    ((RectTransform)go.transform).anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                    InventoryElement el = go.GetComponent<InventoryElement>();
                    el.Position = new Vector2i(x, y);
                    m_elements.Add(el);
                }
        }
        foreach (InventoryElement el in m_elements)
        {
            ItemDrop.ItemData it = m_inventory.GetItemAt(el.Position.x, el.Position.y);
            el.m_icon.gameObject.SetActive(it != null);
            el.m_icon.sprite = it?.GetIcon();
            el.m_amount.gameObject.SetActive(it != null && it.m_shared.m_maxStackSize > 1);
            el.m_amount.text = it != null ? it.m_stack + "/" + it.m_shared.m_maxStackSize : "";
        }
    }

    /// <summary>
    /// The element under the pointer, which the stand-in gives in slot units.
    /// </summary>
    private InventoryElement GetHoveredElement() =>
        m_elements.FirstOrDefault(e => e.gameObject.activeInHierarchy
            && e.Position == new Vector2i(Mathf.RoundToInt(Input.mousePosition.x), Mathf.RoundToInt(Input.mousePosition.y)));
}

public class InventoryElement : MonoBehaviour
{
    public Vector2i Position { get; set; }
    public Image m_icon;
    public TMP_Text m_amount;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    private void Awake() => instance = this;
}

public class HotkeyBar : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    /// <summary>
    /// Centre messages in the order shown.
    /// </summary>
    public readonly List<string> m_centerMessages = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text)
    {
        if (type == MessageType.Center)
            m_centerMessages.Add(Localization.instance.Localize(text));
    }
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    private TextReceiver m_queuedSign;
    private int m_limit;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance != null && instance.m_queuedSign != null;

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_limit = charLimit;
    }

    /// <summary>
    /// The player's answer, cut to the limit, goes to the receiver and the box closes.
    /// </summary>
    public void OnEnter(string text)
    {
        TextReceiver r = m_queuedSign;
        m_queuedSign = null;
        r?.SetText(text.Length > m_limit ? text.Substring(0, m_limit) : text);
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    public bool HasFocus() => m_focused;
}

public class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Localization
{
    public static Localization instance = new Localization();
    private string m_language = "English";
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;
    public void AddWord(string key, string text) => m_words[key] = text;

    /// <summary>
    /// Replaces each $token with its word; unknown tokens stay as they are.
    /// </summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
}
