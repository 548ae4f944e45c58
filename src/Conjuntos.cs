/*
 * Saves and re-equips numbered gear sets in the player's m_customData. Each set is stored under
 * "inventario_conjunto_N" as a string like "prefab:quality;prefab:quality". Guardar records what
 * is equipped now. Poner parses that string and equips the first carried item matching each part.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Inventario
{
    internal static class Conjuntos
    {
        public static void Guardar(Player p, int n)
        {
            // Equipped items without a drop prefab are skipped, since they could not be found
            // again by prefab name.
            var partes = p.GetInventory().GetEquippedItems().Where(i => i.m_dropPrefab != null)
                .Select(i => i.m_dropPrefab.name + ":" + i.m_quality).ToArray();
            // Saving a number again overwrites that number's earlier set.
            p.m_customData["inventario_conjunto_" + n] = string.Join(";", partes);
            Util.Aviso(Txt.T("Conjunto ", "Set ") + n + Txt.T(" guardado (", " saved (") + partes.Length + Txt.T(" piezas)", " pieces)"));
        }

        public static void Poner(Player p, int n)
        {
            // A missing key and an empty string both count as an empty set.
            if (!p.m_customData.TryGetValue("inventario_conjunto_" + n, out string datos) || string.IsNullOrEmpty(datos))
            { Util.Aviso(Txt.T("El conjunto ", "Set ") + n + Txt.T(" está vacío (guárdalo con Ctrl + Alt + ", " is empty (save it with Ctrl + Alt + ") + n + ")"); return; }
            int puestas = 0;
            foreach (string pieza in datos.Split(';'))
            {
                string[] partes = pieza.Split(':');
                // Pieces without a colon are skipped.
                if (partes.Length < 2) continue;
                // Quality is compared as text. When several carried items match, the first one
                // returned wins.
                ItemDrop.ItemData it = p.GetInventory().GetAllItems().FirstOrDefault(i =>
                    i.m_dropPrefab != null && i.m_dropPrefab.name == partes[0] && i.m_quality.ToString() == partes[1]);
                // Pieces that are already equipped, are not carried, or that EquipItem refuses are
                // skipped without a message.
                if (it != null && !p.IsItemEquiped(it) && p.EquipItem(it)) puestas++;
            }
            Util.Aviso(Txt.T("Conjunto ", "Set ") + n + Txt.T(" puesto (", " equipped (") + puestas + Txt.T(" piezas)", " pieces)"));
        }
    }
}
