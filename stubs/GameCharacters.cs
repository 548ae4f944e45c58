/*
 * Stand-in for the game's characters (not the game): the humanoid's worn and held items, and the
 * local player with its custom data, unique keys, foods, carry weight, saving and loading, and
 * spawning. Methods that the plugin patches have one overload each and are kept from inlining.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public bool IsDead() => m_health <= 0f;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null)
            MessageHud.instance.ShowMessage(type, msg);
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory(8, 4);
    protected ItemDrop.ItemData m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem;
    protected ItemDrop.ItemData m_rightItem, m_leftItem, m_ammoItem;
    /// <summary>
    /// Every field above that holds a worn or held item.
    /// </summary>
    private static readonly System.Reflection.FieldInfo[] Huecos = typeof(Humanoid)
        .GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
        .Where(f => f.FieldType == typeof(ItemDrop.ItemData)).ToArray();

    public Inventory GetInventory() => m_inventory;

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && item.m_equipped;

    /// <summary>
    /// Puts a carried item on by its type; the piece it replaces comes off. Refuses what is not
    /// carried or cannot be worn or held.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item))
            return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: Poner(ref m_helmetItem, item); break;
            case ItemDrop.ItemData.ItemType.Chest: Poner(ref m_chestItem, item); break;
            case ItemDrop.ItemData.ItemType.Legs: Poner(ref m_legItem, item); break;
            case ItemDrop.ItemData.ItemType.Shoulder: Poner(ref m_shoulderItem, item); break;
            case ItemDrop.ItemData.ItemType.Utility: Poner(ref m_utilityItem, item); break;
            case ItemDrop.ItemData.ItemType.Ammo: Poner(ref m_ammoItem, item); break;
            case ItemDrop.ItemData.ItemType.Shield: Poner(ref m_leftItem, item); break;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool: Poner(ref m_rightItem, item); break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
                if (m_leftItem != null) UnequipItem(m_leftItem);
                Poner(ref m_rightItem, item);
                break;
            default: return false;
        }
        return true;
    }

    private void Poner(ref ItemDrop.ItemData hueco, ItemDrop.ItemData item)
    {
        ItemDrop.ItemData antes = hueco;
        hueco = item;
        item.m_equipped = true;
        if (antes != null && antes != item)
            UnequipItem(antes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
            return;
        foreach (System.Reflection.FieldInfo f in Huecos)
            if (f.GetValue(this) == item)
                f.SetValue(this, null);
        item.m_equipped = false;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private readonly Dictionary<string, string> m_uniques = new Dictionary<string, string>();
    public long m_playerID = 1;
    public float m_maxCarryWeight = 300f;
    /// <summary>
    /// Eaten foods by name, with the time each wears off.
    /// </summary>
    private readonly Dictionary<string, float> m_foods = new Dictionary<string, float>();

    public long GetPlayerID() => m_playerID;
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    private void AddUniqueKeyValue(string key, string value) => m_uniques[key] = value;
    private bool TryGetUniqueKeyValue(string key, out string value) => m_uniques.TryGetValue(key, out value);

    /// <summary>
    /// The game's own sizing: the grid gets that many rows.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInventorySize(int rows) => m_inventory.SetHeight(rows);

    /// <summary>
    /// At most three foods at once, never the same one twice.
    /// </summary>
    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (string f in m_foods.Where(f => f.Value <= Time.time).Select(f => f.Key).ToList())
            m_foods.Remove(f);
        bool puede = m_foods.Count < 3 && !m_foods.ContainsKey(item.m_shared.m_name);
        if (!puede && showMessages)
            Message(MessageHud.MessageType.Center, "You can't eat more of that");
        return puede;
    }

    /// <summary>
    /// Eats or drinks one of a consumable, or puts on anything else.
    /// </summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
        {
            EquipItem(item);
            return;
        }
        if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f)
        {
            if (!CanEat(item, true))
                return;
            m_foods[item.m_shared.m_name] = Time.time + item.m_shared.m_foodBurnTime;
        }
        inventory.RemoveItem(item, 1);
    }

    /// <summary>
    /// Items, custom data and unique keys, one tab-separated line each.
    /// </summary>
    public string Save() =>
        m_inventory.Save()
        + string.Concat(m_customData.Select(d => "data\t" + d.Key + "\t" + d.Value + "\n"))
        + string.Concat(m_uniques.Select(d => "key\t" + d.Key + "\t" + d.Value + "\n"));

    /// <summary>
    /// Reads what Save wrote; worn items are put on again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(string data)
    {
        List<string[]> lineas = data.Split('\n').Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
        m_inventory.Load(lineas);
        foreach (string[] c in lineas)
            if (c[0] == "data") m_customData[c[1]] = c[2];
            else if (c[0] == "key") m_uniques[c[1]] = c[2];
        foreach (ItemDrop.ItemData it in m_inventory.GetEquippedItems())
        {
            it.m_equipped = false;
            EquipItem(it, false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }
}
