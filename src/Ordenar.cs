/*
 * Sorts a band of inventory rows in place. It lists the unlocked slots of rows desde to hasta-1
 * and takes the items sitting in those slots. Equal stackable items are merged first. The rest are
 * ordered by type rank, name, quality and stack size, and each item is given the next free slot in
 * that order. Items in locked slots or outside the band never move, and their slots are never
 * handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventario
{
    internal static class Ordenar
    {
        // por tipo: lo que se usa delante, lo del fondo se queda abajo
        private static int Orden(ItemDrop.ItemData it)
        {
            // Lower rank sorts first. Trophy is 15, above the default 14, so trophies land after
            // every type that falls into default.
            switch (it.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon: return 0;
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon: case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return 1;
                case ItemDrop.ItemData.ItemType.Bow: return 2;
                case ItemDrop.ItemData.ItemType.Shield: return 3;
                case ItemDrop.ItemData.ItemType.Torch: return 4;
                case ItemDrop.ItemData.ItemType.Tool: return 5;
                case ItemDrop.ItemData.ItemType.Helmet: return 6;
                case ItemDrop.ItemData.ItemType.Chest: return 7;
                case ItemDrop.ItemData.ItemType.Legs: return 8;
                case ItemDrop.ItemData.ItemType.Shoulder: return 9;
                case ItemDrop.ItemData.ItemType.Utility: return 10;
                case ItemDrop.ItemData.ItemType.Consumable: return 11;
                case ItemDrop.ItemData.ItemType.Ammo: return 12;
                case ItemDrop.ItemData.ItemType.Material: return 13;
                case ItemDrop.ItemData.ItemType.Trophy: return 15;
                default: return 14;   // Fish, Misc y los demás
            }
        }

        // "desde" y "hasta" son filas del inventario; "bloqueado" dice si un hueco no se toca
        public static void Hacer(Inventory inv, int desde, int hasta, Func<Vector2i, bool> bloqueado)
        {
            // Slots are listed row by row, left to right. With width 8 and desde 1, huecos[0] is
            // (0,1) and huecos[8] is (0,2).
            List<Vector2i> huecos = new List<Vector2i>();
            for (int y = desde; y < hasta; y++)
                for (int x = 0; x < inv.GetWidth(); x++)
                {
                    Vector2i v = new Vector2i(x, y);
                    if (!bloqueado(v)) huecos.Add(v);
                }
            // Positions are read before any are rewritten, so only items that start inside the
            // band and outside a locked slot take part.
            List<ItemDrop.ItemData> items = inv.GetAllItems()
                .Where(i => i.m_gridPos.y >= desde && i.m_gridPos.y < hasta && !bloqueado(i.m_gridPos))
                .ToList();
            // unir los apilables iguales antes de colocar
            foreach (var grupo in items.Where(i => i.m_shared.m_maxStackSize > 1
                                                   && (i.m_customData == null || i.m_customData.Count == 0))
                                       .GroupBy(i => (i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name) + "|"
                                                    + i.m_quality + "|" + i.m_worldLevel).ToList())
            {
                // Groups are keyed by prefab name (or shared name when there is no prefab),
                // quality and world level. Items with custom data are left out of the grouping, so
                // they are never merged.
                List<ItemDrop.ItemData> lista = grupo.ToList();
                // A group of one has nothing to merge.
                if (lista.Count < 2) continue;
                int total = lista.Sum(i => i.m_stack), max = lista[0].m_shared.m_maxStackSize;
                foreach (ItemDrop.ItemData it in lista)
                {
                    // Stacks are filled greedily in list order. With max 50 and stacks 30, 40 and
                    // 10, the total is 80: the stacks become 50, 30 and 0.
                    int cabe = Math.Min(max, total);
                    it.m_stack = cabe; total -= cabe;
                    // Emptied items leave both the inventory and the list, so they get no slot.
                    if (cabe == 0) { inv.RemoveItem(it); items.Remove(it); }
                }
            }
            // Ties on type rank break by name, then by higher quality first, then by bigger stack
            // first.
            items = items.OrderBy(Orden).ThenBy(Util.Nombre).ThenByDescending(i => i.m_quality)
                         .ThenByDescending(i => i.m_stack).ToList();
            // The second bound keeps the index inside huecos. Any items beyond it keep their
            // current position.
            for (int i = 0; i < items.Count && i < huecos.Count; i++) items[i].m_gridPos = huecos[i];
            Util.Cambiado(inv);
        }
    }
}
