/*
 * Two Harmony postfixes. The first runs after the local player equips ammo successfully and moves
 * it into the first free of the first HuecosMunicion columns of the ammo row. The second runs
 * after each InventoryGrid.UpdateGui and adds overlays to every slot element: a gold outline for
 * locked slots, only on the player's own grid, and a translucent green fill for search matches.
 * Overlays are created the first time they are needed and are only shown or hidden after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Inventario
{

    // la munición que se equipa se queda en su fila
    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    internal static class ParcheMunicion
    {
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
        {
            // This skips a failed equip, equips made while Equipo.Cargando is set, and the
            // inactive mod.
            if (!__result || item == null || Equipo.Cargando || !Plugin.Activo.Value) return;
            if (Player.m_localPlayer == null || __instance != Player.m_localPlayer) return;
            if (!Equipo.EsMunicion(item)) return;
            Inventory inv = __instance.GetInventory();
            // Inventories with fewer than 6 rows are left alone.
            if (inv.GetHeight() < 6) return;
            int fila = Equipo.FilaMunicion(inv);
            if (item.m_gridPos.y == fila) return;
            // If every ammo slot is taken, the item stays where it is.
            for (int x = 0; x < Equipo.HuecosMunicion; x++)
                if (inv.GetItemAt(x, fila) == null)
                { item.m_gridPos = new Vector2i(x, fila); Util.Cambiado(inv); break; }
        }
    }

    // marcas del candado (puntos dorados en las esquinas) y de la búsqueda (verde)
    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class ParcheMarcas
    {
        /// <summary>
        /// m_elements is private, so it is read through reflection.
        /// </summary>
        private static readonly System.Reflection.FieldInfo Elementos = AccessTools.Field(typeof(InventoryGrid), "m_elements");
        private static void Postfix(InventoryGrid __instance)
        {
            Player p = Player.m_localPlayer;
            Inventory inv = __instance.GetInventory();
            if (p == null || inv == null || !Plugin.Activo.Value) return;
            var lista = Elementos.GetValue(__instance) as List<InventoryElement>;
            if (lista == null) return;
            bool mio = inv == p.GetInventory();
            // cand is null for other grids. The mio && check below keeps it from being used there.
            HashSet<string> cand = mio ? Candados.Lista(p) : null;
            foreach (InventoryElement el in lista)
            {
                if (el == null) continue;
                Vector2i v = el.Position;
                Marca(el, "pi_candado", mio && cand.Contains(v.x + "," + v.y), new Color(1f, 0.78f, 0.25f, 0.95f), true);
                // Search highlights also apply to chest grids.
                Marca(el, "pi_busca", Buscador.Coincide(inv.GetItemAt(v.x, v.y)), new Color(0.30f, 1f, 0.40f, 0.28f), false);
            }
        }

        // nombre, activo, color y si va en las esquinas (candado) o cubre todo (búsqueda)
        private static void Marca(InventoryElement el, string nombre, bool activo, Color color, bool esquina)
        {
            // The overlay is found by name, so each element gets at most one overlay of each kind.
            Transform t = el.transform.Find(nombre);
            if (t == null)
            {
                // Nothing is created for an overlay that would start hidden.
                if (!activo) return;
                var go = new GameObject(nombre, typeof(RectTransform), typeof(UnityEngine.UI.Image));
                go.transform.SetParent(el.transform, false);
                RectTransform r = (RectTransform)go.transform;
                // The overlay stretches over the whole slot.
                r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero;
                // raycastTarget is false so the overlay does not block clicks on the slot.
                var img = go.GetComponent<UnityEngine.UI.Image>(); img.raycastTarget = false;
                if (esquina)
                {
                    // The parent stays transparent, so only the four strips show.
                    img.color = Color.clear;
                    // Four 2-unit strips are added: c 0 is the left edge, 1 the right, 2 the
                    // bottom and 3 the top. Together they outline the slot.
                    for (int c = 0; c < 4; c++)
                    {
                        var b = new GameObject("borde", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                        b.transform.SetParent(go.transform, false);
                        RectTransform br = (RectTransform)b.transform;
                        br.anchorMin = new Vector2(c == 1 ? 1 : 0, c == 3 ? 1 : 0);
                        br.anchorMax = new Vector2(c == 0 ? 0 : 1, c == 2 ? 0 : 1);
                        br.pivot = new Vector2(c == 1 ? 1 : 0, c == 3 ? 1 : 0);
                        br.offsetMin = br.offsetMax = Vector2.zero;
                        br.sizeDelta = new Vector2(c < 2 ? 2 : 0, c >= 2 ? 2 : 0);
                        var bi = b.GetComponent<UnityEngine.UI.Image>();
                        bi.color = color; bi.raycastTarget = false;
                    }
                }
                else img.color = color;
                t = go.transform;
            }
            // SetActive is called only when the state changes.
            if (t.gameObject.activeSelf != activo) t.gameObject.SetActive(activo);
        }
    }
}
