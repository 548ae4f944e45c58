/*
 * Moves items from the backpack into nearby containers built by this player that already hold an
 * item of the same name. It gathers candidate chests within the configured radius, nearest first.
 * It then appends any containers returned by another mod's method, found through reflection. Each
 * eligible item goes whole to the first chest that accepts its full stack. Every chest that
 * received something is saved through the reflected Container.Save, and a count message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Inventario
{
    internal static class Cofres
    {
        // el modo "red de mesas" de Cofres como materiales, por reflexión
        private static readonly System.Reflection.MethodInfo RedCofres = AccessTools.TypeByName("CofresComoMaterialesMod.RedMesasApi") is Type t
            ? AccessTools.Method(t, "CofresDeRed", new[] { typeof(Vector3) }) : null;
        /// <summary>
        /// This is resolved once. If the method is not found, the null-conditional call below skips
        /// saving.
        /// </summary>
        private static readonly System.Reflection.MethodInfo Guardar = AccessTools.Method(typeof(Container), "Save");

        // "Dejar en cofres": vuelca a los cofres propios cercanos que ya tienen ese objeto, también a los del modo red de mesas
        public static void Dejar(Player p)
        {
            Inventory inv = p.GetInventory();
            // tocados is a set, so a chest that receives several items is counted once in the
            // message.
            int fila = Equipo.Fila(inv), movidos = 0; var tocados = new HashSet<Container>();
            // Tombstones and names containing "feeder" are excluded. A chest in use is allowed
            // only if it is the one the player has open.
            List<Container> cerca = UnityEngine.Object.FindObjectsOfType<Container>()
                .Where(c => c != null && c.GetComponent<TombStone>() == null && c.GetInventory() != null
                            && c.GetComponentInParent<Piece>() != null
                            && c.GetComponentInParent<Piece>().GetCreator() == p.GetPlayerID()
                            && Vector3.Distance(c.transform.position, p.transform.position) <= Opciones.RadioCofres.Value
                            && (!c.IsInUse() || c == Util.CofreAbierto.GetValue(InventoryGui.instance) as Container)
                            && c.name.IndexOf("feeder", StringComparison.OrdinalIgnoreCase) < 0)
                .OrderBy(c => Vector3.Distance(c.transform.position, p.transform.position)).ToList();
            // This counts only containers added from the network, for the log line.
            int desdeLaRed = 0;
            if (RedCofres != null)
                try
                {
                    // Any result that is not a List<Container> is ignored. Network chests go after
                    // the nearby ones, skipping duplicates. On an exception, a warning is logged
                    // and the nearby list is still used.
                    if (RedCofres.Invoke(null, new object[] { p.transform.position }) is List<Container> redDeMesas)
                        foreach (Container c in redDeMesas)
                            if (c != null && c.GetInventory() != null && !cerca.Contains(c)) { cerca.Add(c); desdeLaRed++; }
                }
                catch (Exception e) { Plugin.Log.LogWarning("Inventario: red de mesas: " + e.Message); }
            HashSet<string> candados = Candados.Lista(p);
            // The inventory is copied to a list because items are removed from it inside the loop.
            foreach (ItemDrop.ItemData it in inv.GetAllItems().ToList())
            {
                // Row 0 and every row from the equipment row on stay with the player.
                if (it.m_gridPos.y == 0 || it.m_gridPos.y >= fila) continue;     // barra de acción y zona rápida
                // Lock keys use the "x,y" format that Candados.Lista returns.
                if (candados.Contains(it.m_gridPos.x + "," + it.m_gridPos.y)) continue;   // un objeto bloqueado no se va a los cofres
                if (p.IsItemEquiped(it)) continue;
                foreach (Container c in cerca)
                {
                    Inventory en = c.GetInventory();
                    // The target must already hold an item with the same shared name and must
                    // accept the whole stack; partial stacks are never split.
                    if (!en.ContainsItemByName(it.m_shared.m_name) || !en.CanAddItem(it, it.m_stack)) continue;
                    ZNetView vista = c.GetComponent<ZNetView>();
                    // Ownership is claimed before the container's inventory is changed, when this
                    // client does not own its network view.
                    if (vista != null && !vista.IsOwner()) vista.ClaimOwnership();
                    // The item leaves the backpack only after AddItem succeeds. The break sends it
                    // to a single chest.
                    if (en.AddItem(it)) { inv.RemoveItem(it); movidos++; tocados.Add(c); break; }
                }
            }
            // Exceptions from Save are swallowed, so one failing chest does not stop the rest.
            foreach (Container c in tocados) { try { Guardar?.Invoke(c, null); } catch { } }
            if (desdeLaRed > 0) Plugin.Log.LogInfo("Inventario: dejar en cofres con " + desdeLaRed + " cofres de la red de mesas");
            Util.Aviso(movidos > 0 ? (Txt.Espanol ? "Dejados " + movidos + (movidos == 1 ? " objeto en " : " objetos en ") + tocados.Count + (tocados.Count == 1 ? " cofre" : " cofres")
                                                 : "Stored " + movidos + (movidos == 1 ? " item in " : " items in ") + tocados.Count + (tocados.Count == 1 ? " chest" : " chests"))
                       : Txt.T("Ningún cofre cercano tiene lo que llevas", "No nearby chest has what you carry"));
        }
    }
}
