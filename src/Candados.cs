/*
 * Keeps each character's locked backpack positions in the player's m_customData, stored as "x,y"
 * entries joined by semicolons. Toggling a lock rewrites the stored text and shows an on-screen
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Inventario
{
    // =========================================================================
    // Candados por hueco, con persistencia en el jugador
    // =========================================================================
    internal static class Candados
    {
        private const string Clave = "inventario_candados";

        /// <summary>
        /// The text is parsed again on every call, so callers get a fresh set. Empty pieces are
        /// dropped and duplicates collapse. A null player or a missing key gives an empty set.
        /// </summary>
        public static HashSet<string> Lista(Player p)
        {
            HashSet<string> s = new HashSet<string>();
            if (p != null && p.m_customData.TryGetValue(Clave, out string txt))
                foreach (string a in txt.Split(';'))
                    if (a.Length > 0)
                        s.Add(a);
            return s;
        }

        public static bool Tiene(Player p, Vector2i pos)
        {
            // Example: position (3, 1) is matched as "3,1".
            return Lista(p).Contains(pos.x + "," + pos.y);
        }

        public static void Alternar(Player p, Vector2i pos)
        {
            HashSet<string> s = Lista(p);
            string clave = pos.x + "," + pos.y;
            // Remove returns false when the position was not locked, and the same call then adds
            // it.
            if (!s.Remove(clave))
                s.Add(clave);
            p.m_customData[Clave] = string.Join(";", s);
            Util.Aviso(s.Contains(clave) ? Txt.T("Hueco con candado", "Slot locked") : Txt.T("Candado quitado", "Slot unlocked"));
        }
    }
}
