/*
 * Holds the search text entered through the game's text input and reports whether an item's
 * display name contains it, ignoring case, for 20 seconds after each entry.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Inventario
{
    // Buscador: un cuadro donde escribes y lo que coincide se marca (mochila y cofre), esté donde esté
    internal class Buscador : TextReceiver
    {
        public static string Texto = "";
        public static float Hasta;   // deja de filtrar a los 20 s de la búsqueda
        public string GetText() => Texto;
        /// <summary>
        /// A null entry becomes empty text, which turns matching off.
        /// </summary>
        public void SetText(string t) { Texto = (t ?? "").Trim(); Hasta = Time.time + 20f; }

        // ¿este objeto coincide con la búsqueda?
        public static bool Coincide(ItemDrop.ItemData it) =>
            it != null && Texto.Length > 0 && Time.time < Hasta
            && Util.Nombre(it).IndexOf(Texto, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
