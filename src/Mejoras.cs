/*
 * Runs every frame for the local player. It first handles hotkeys: sorting the backpack or an open
 * chest, toggling the lock on the hovered slot, opening the search box, storing items in chests,
 * and saving or equipping sets. Every 2 seconds it then checks equipped-item durability and carry
 * weight, and eats automatically. Warnings are remembered until their condition clears, so each
 * message shows once instead of at every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Inventario
{
    // vigilancia ligera y teclas (TextReceiver no es MonoBehaviour; lo hospedamos en nuestro propio objeto)
    internal class Mejoras : MonoBehaviour
    {
        /// <summary>
        /// This holds the equipped items already warned about. An item is removed when its ratio
        /// rises above the threshold or reaches zero, so it can warn again later.
        /// </summary>
        private readonly HashSet<ItemDrop.ItemData> _avisados = new HashSet<ItemDrop.ItemData>();
        /// <summary>
        /// This one instance is handed to TextInput, so the text entered lands in Buscador's static
        /// text.
        /// </summary>
        private static readonly Buscador _buscador = new Buscador();
        private float _siguiente;
        /// <summary>
        /// This stays true while the weight warning is active and is only reset below 85 % of max.
        /// </summary>
        private bool _avisoPeso;

        private void Update()
        {
            Player p = Player.m_localPlayer;
            if (p == null || !Plugin.Activo.Value || p.IsDead()) return;
            Inventory inv = p.GetInventory();
            // Inventories with fewer than 5 rows are left alone.
            if (inv == null || inv.GetHeight() < 5) return;

            bool gui = InventoryGui.IsVisible();
            // Keys are handled only when Util.PuedeTeclear allows it. The periodic checks below
            // run either way.
            if (Util.PuedeTeclear())
            {
                if (gui && Input.GetKeyDown(Opciones.TeclaOrdenar.Value))
                {
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        // con Shift se ordena el cofre abierto; sin Shift, la mochila
                        Container abierto = Util.CofreAbierto.GetValue(InventoryGui.instance) as Container;
                        if (abierto != null)
                        {
                            // The whole chest is sorted, every row, with nothing locked.
                            Ordenar.Hacer(abierto.GetInventory(), 0, abierto.GetInventory().GetHeight(), _ => false);
                            Util.Aviso(Txt.T("Cofre ordenado", "Chest sorted"));
                        }
                    }
                    else
                    {
                        HashSet<string> cand = Candados.Lista(p);
                        // Sorting starts at row 1 unless OrdenarBarra is set, and stops before the
                        // Equipo.Fila row. Locked "x,y" slots stay put.
                        Ordenar.Hacer(inv, Opciones.OrdenarBarra.Value ? 0 : 1, Equipo.Fila(inv), v => cand.Contains(v.x + "," + v.y));
                        Util.Aviso(Txt.T("Mochila ordenada", "Backpack sorted"));
                    }
                }
                if (gui && Input.GetKeyDown(Opciones.TeclaCandado.Value))
                {
                    InventoryGrid g = Util.GridJugador.GetValue(InventoryGui.instance) as InventoryGrid;
                    InventoryElement el = g != null ? Util.Encima.Invoke(g, null) as InventoryElement : null;
                    // Only slots above the Equipo.Fila row can be locked.
                    if (el != null && el.Position.y < Equipo.Fila(inv)) Candados.Alternar(p, el.Position);
                }
                if (gui && Input.GetKeyDown(Opciones.TeclaBuscar.Value))
                {
                    // Input is limited to 30 characters.
                    TextInput.instance?.RequestText(_buscador, Txt.T("Buscar en la mochila y el cofre", "Search backpack and chest"), 30);
                }
                // This key works even with the inventory closed.
                if (Input.GetKeyDown(Opciones.TeclaCofres.Value)) Cofres.Dejar(p);
                // Ctrl + Alt + N guarda el set N; Alt + N lo pone
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    for (int n = 1; n <= 3; n++)
                        if (Input.GetKeyDown(KeyCode.Alpha0 + n))
                        {
                            // KeyCode.Alpha0 + n yields Alpha1 to Alpha3. With Ctrl held, the set
                            // is saved; otherwise it is equipped.
                            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) Conjuntos.Guardar(p, n);
                            else Conjuntos.Poner(p, n);
                        }
            }

            if (Time.time < _siguiente) return;
            // This throttles everything below to once every 2 seconds.
            _siguiente = Time.time + 2f;
            if (Opciones.Desgaste.Value)
                foreach (ItemDrop.ItemData it in inv.GetEquippedItems())
                    if (it.m_shared.m_useDurability)
                    {
                        float max = it.GetMaxDurability();
                        if (max <= 0) continue;
                        // For example, durability 40 of max 200 gives r = 0.2. With a threshold of
                        // 0.25 this warns once, showing 20 %.
                        float r = it.m_durability / max;
                        // Requiring r > 0 keeps broken items from warning and drops them from the
                        // set.
                        if (r < Opciones.UmbralDesgaste.Value && r > 0)
                        { if (_avisados.Add(it)) Util.Aviso(Txt.Espanol ? "¡" + Util.Nombre(it) + " está a punto de romperse! (" + Mathf.RoundToInt(r * 100) + " %)" : Util.Nombre(it) + " is about to break! (" + Mathf.RoundToInt(r * 100) + " %)"); }
                        else _avisados.Remove(it);
                    }
            if (Opciones.Peso.Value)
            {
                float peso = inv.GetTotalWeight(), max = p.GetMaxCarryWeight();
                // For example, with max 300 the warning fires above 270. It re-arms only after
                // weight drops below 255. Being over max neither warns nor re-arms.
                if (max > 0 && peso > max * 0.9f && peso <= max)
                { if (!_avisoPeso) { _avisoPeso = true; Util.Aviso(Txt.T("Casi al peso máximo (", "Almost at max weight (") + Mathf.RoundToInt(peso) + " / " + Mathf.RoundToInt(max) + ")"); } }
                else if (peso < max * 0.85f) _avisoPeso = false;
            }
            if (Opciones.ComerSolo.Value)
            {
                // solo los huecos de comida y en orden; solo lo que da comida
                int fila = Equipo.Fila(inv);
                // Columns 5 to 7 of the Equipo.Fila row are checked left to right. At most one
                // item is eaten per check: the first edible one CanEat accepts.
                for (int x = Equipo.PrimerRapido; x < Equipo.PrimerRapido + Equipo.Rapidos; x++)
                {
                    ItemDrop.ItemData it = inv.GetItemAt(x, fila);
                    if (it == null || it.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) continue;
                    if (it.m_shared.m_food <= 0 && it.m_shared.m_foodStamina <= 0 && it.m_shared.m_foodEitr <= 0) continue;
                    if (!p.CanEat(it, false)) continue;
                    p.UseItem(inv, it, false);
                    break;
                }
            }
        }
    }
}
