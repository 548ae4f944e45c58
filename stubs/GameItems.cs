/*
 * Stand-in for the game's items and inventories (not the game): item data with its shared data,
 * the item table, and the inventory grid with stacking, free-slot search, moves and weight. Every
 * change raises the private Changed. Methods that the plugin patches have one overload each and
 * are kept from inlining.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => x * 1000 + y;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Fish, TwoHandedWeaponLeft, AmmoNonEquipable,
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_food, m_foodStamina, m_foodEitr;
            /// <summary>
            /// Seconds an eaten food lasts.
            /// </summary>
            public float m_foodBurnTime = 600f;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_worldLevel;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;
        public bool m_equipped;

        public float GetMaxDurability() => m_shared.m_maxDurability;
        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();

        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }
    }
}

/// <summary>
/// The table of item prefabs, by name.
/// </summary>
public class ObjectDB
{
    public static ObjectDB instance = new ObjectDB();
    public List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(g => g.name == name);
}

public class Inventory
{
    private readonly int m_width;
    private int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public System.Action m_onChanged;

    public Inventory(int w, int h) { m_width = w; m_height = h; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public void SetHeight(int h) => m_height = h;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool ContainsItemByName(string name) => m_inventory.Any(i => i.m_shared.m_name == name);
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
    public float GetTotalWeight() => m_inventory.Sum(i => i.m_shared.m_weight * i.m_stack);

    /// <summary>
    /// Scans rows from the top, or from the bottom when topFirst is false, each left to right.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int k = 0; k < m_height; k++)
        {
            int y = topFirst ? k : m_height - 1 - k;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                    return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveEmptySlot() => GetEmptySlots() > 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count(i => i.m_gridPos.x < m_width && i.m_gridPos.y < m_height);

    private IEnumerable<ItemDrop.ItemData> Pilas(ItemDrop.ItemData item) =>
        m_inventory.Where(i => i != item && i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality
                               && i.m_worldLevel == item.m_worldLevel && i.m_stack < i.m_shared.m_maxStackSize);

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
            stack = item.m_stack;
        return Pilas(item).Sum(i => i.m_shared.m_maxStackSize - i.m_stack) + GetEmptySlots() * item.m_shared.m_maxStackSize >= stack;
    }

    /// <summary>
    /// Tops up equal stacks first; what is left takes an empty slot, weapons and tools from the
    /// top row, everything else from the bottom one.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
            return false;
        foreach (ItemDrop.ItemData pila in Pilas(item).ToList())
        {
            int n = System.Math.Min(item.m_stack, pila.m_shared.m_maxStackSize - pila.m_stack);
            pila.m_stack += n;
            item.m_stack -= n;
        }
        if (item.m_stack > 0 && HaveEmptySlot())
        {
            ItemDrop.ItemData.ItemType t = item.m_shared.m_itemType;
            bool arriba = t == ItemDrop.ItemData.ItemType.OneHandedWeapon || t == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || t == ItemDrop.ItemData.ItemType.Bow || t == ItemDrop.ItemData.ItemType.Shield
                || t == ItemDrop.ItemData.ItemType.Torch || t == ItemDrop.ItemData.ItemType.Tool;
            item.m_gridPos = FindEmptySlot(arriba);
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item))
            return false;
        Changed();
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0)
            m_inventory.Remove(item);
        Changed();
    }

    /// <summary>
    /// A drag inside this inventory: onto an equal stack it merges what fits, onto another item
    /// the two swap places.
    /// </summary>
    public void MoveItem(ItemDrop.ItemData item, Vector2i pos)
    {
        ItemDrop.ItemData alli = GetItemAt(pos.x, pos.y);
        if (alli != null && alli != item && Pilas(item).Contains(alli))
        {
            int n = System.Math.Min(item.m_stack, alli.m_shared.m_maxStackSize - alli.m_stack);
            alli.m_stack += n;
            item.m_stack -= n;
            if (item.m_stack <= 0)
                m_inventory.Remove(item);
        }
        else
        {
            if (alli != null)
                alli.m_gridPos = item.m_gridPos;
            item.m_gridPos = pos;
        }
        Changed();
    }

    /// <summary>
    /// A drag from another inventory onto slot pos of this one, by the rule of MoveItem: what does
    /// not fit onto an equal stack stays where it was, and an item in the way goes to the other
    /// inventory in its place.
    /// </summary>
    public void MoveItemFrom(Inventory from, ItemDrop.ItemData item, Vector2i pos)
    {
        ItemDrop.ItemData alli = GetItemAt(pos.x, pos.y);
        if (alli != null && Pilas(item).Contains(alli))
        {
            int n = System.Math.Min(item.m_stack, alli.m_shared.m_maxStackSize - alli.m_stack);
            alli.m_stack += n;
            from.RemoveItem(item, n);
        }
        else
        {
            if (alli != null)
            {
                m_inventory.Remove(alli);
                alli.m_gridPos = item.m_gridPos;
                from.m_inventory.Add(alli);
            }
            from.RemoveItem(item);
            item.m_gridPos = pos;
            m_inventory.Add(item);
        }
        Changed();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Changed() => m_onChanged?.Invoke();

    /// <summary>
    /// One line an item: prefab, stack, quality, x, y, durability, worn.
    /// </summary>
    public string Save()
    {
        var sb = new StringBuilder();
        foreach (ItemDrop.ItemData i in m_inventory.Where(i => i.m_dropPrefab != null))
            sb.Append(string.Join("\t", "item", i.m_dropPrefab.name, i.m_stack, i.m_quality, i.m_gridPos.x, i.m_gridPos.y,
                i.m_durability.ToString(System.Globalization.CultureInfo.InvariantCulture), i.m_equipped)).Append('\n');
        return sb.ToString();
    }

    /// <summary>
    /// Reads the lines Save wrote, each item at its saved slot; an item whose slot lies outside the
    /// grid is lost. Other lines are left alone.
    /// </summary>
    public void Load(IEnumerable<string[]> lineas)
    {
        m_inventory.Clear();
        foreach (string[] c in lineas.Where(c => c[0] == "item"))
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(c[1]);
            if (prefab == null || int.Parse(c[4]) >= m_width || int.Parse(c[5]) >= m_height)
                continue;
            ItemDrop.ItemData it = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            it.m_stack = int.Parse(c[2]);
            it.m_quality = int.Parse(c[3]);
            it.m_gridPos = new Vector2i(int.Parse(c[4]), int.Parse(c[5]));
            it.m_durability = float.Parse(c[6], System.Globalization.CultureInfo.InvariantCulture);
            it.m_equipped = bool.Parse(c[7]);
            m_inventory.Add(it);
        }
        Changed();
    }
}
