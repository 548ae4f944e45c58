/*
 * Binds the remaining settings: the sort, lock, chest-storage and search keys, the ammo slot
 * count, and the warning thresholds. It also provides small helpers shared across the mod. These
 * raise an inventory's change event, check whether a hotkey press may act, show a centre-screen
 * message and return a localized item name.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Inventario
{
    // =========================================================================
    // Opciones
    // =========================================================================
    internal static class Opciones
    {
        public static ConfigEntry<KeyCode> TeclaOrdenar;
        public static ConfigEntry<KeyCode> TeclaCandado, TeclaCofres, TeclaBuscar;
        /// <summary>
        /// Read through Equipo.HuecosMunicion, which clamps it to 0-8.
        /// </summary>
        public static ConfigEntry<int> Municion;
        public static ConfigEntry<bool> OrdenarBarra, Desgaste, ComerSolo;
        public static ConfigEntry<bool> Peso;
        public static ConfigEntry<float> UmbralDesgaste;
        public static ConfigEntry<float> RadioCofres;

        /// <summary>
        /// Paneles.Crear runs first. Until this method runs, Municion is null and
        /// Equipo.HuecosMunicion falls back to 3.
        /// </summary>
        public static void Crear(ConfigFile c)
        {
            Paneles.Crear(c);
            Municion = c.Bind("2. Acceso rápido", "RanurasMunicion", 3,
                "Ammo slots (0-8) in their own panel. Ammo only; equipped arrows, bolts or bait go there (Ranuras de munición en su propio panel).");
            TeclaOrdenar = c.Bind("3. Ordenar", "Tecla", KeyCode.O,
                "Inventory open: sorts the backpack (with Shift: the open chest) (Ordena la mochila; con Mayúsculas, el cofre abierto).");
            OrdenarBarra = c.Bind("3. Ordenar", "IncluirBarra1a8", false,
                "If true, also sorts the first row, the 1-8 bar (Si es true, también ordena la barra 1-8).");
            TeclaCandado = c.Bind("4. Candados", "Tecla", KeyCode.L,
                "Mouse over a backpack slot: toggles its lock; locked slots are skipped when sorting or storing in chests (Pone o quita el candado de un hueco).");
            TeclaCofres = c.Bind("5. Dejar en cofres", "Tecla", KeyCode.K,
                "Stores each backpack item in one of your chests that already holds it: nearby chests and, within range of a workbench, its whole network (Cofres como materiales mod) (Deja los objetos en tus cofres que ya los tienen).");
            RadioCofres = c.Bind("5. Dejar en cofres", "Radio", 12f,
                "Radius in meters to look for chests (Metros alrededor en los que busca cofres).");
            Desgaste = c.Bind("6. Avisos", "Desgaste", true,
                "Warns when something you wear is about to break (Avisa cuando algo puesto está a punto de romperse).");
            // A fraction of full durability, so 0.15 means 15 %.
            UmbralDesgaste = c.Bind("6. Avisos", "UmbralDesgaste", 0.15f,
                "Warns below this durability fraction, 0.15 = 15 % (Avisa por debajo de esta fracción de durabilidad).");
            Peso = c.Bind("6. Avisos", "Peso", true,
                "Warns when you get close to the maximum weight (Avisa al acercarte al peso máximo).");
            ComerSolo = c.Bind("2. Acceso rápido", "ComerSolo", true,
                "Automatically eats the food in the 3 food slots as soon as you can eat, so they need no key (Come sola la comida de las 3 ranuras de comida).");
            TeclaBuscar = c.Bind("8. Buscador", "Tecla", KeyCode.J,
                "Inventory open: searches items by name and highlights them in the backpack and chest (Busca un objeto por nombre y lo resalta).");
        }
    }

    // =========================================================================
    // Utilidades
    // =========================================================================
    internal static class Util
    {
        private static readonly MethodInfo Cambio = AccessTools.Method(typeof(Inventory), "Changed");

        /// <summary>
        /// Reflected GUI members: the player grid, the chest grid, the open container, and the
        /// grid's hovered-element method.
        /// </summary>
        public static readonly FieldInfo GridJugador = AccessTools.Field(typeof(InventoryGui), "m_playerGrid");
        public static readonly FieldInfo GridCofre = AccessTools.Field(typeof(InventoryGui), "m_containerGrid");
        public static readonly FieldInfo CofreAbierto = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
        public static readonly MethodInfo Encima = AccessTools.Method(typeof(InventoryGrid), "GetHoveredElement");

        /// <summary>
        /// Calls Inventory.Changed with a default value for every parameter: a default instance for
        /// value types and null otherwise. It therefore works whatever parameters the method
        /// declares. For the player's inventory this also triggers Ordenar through the Changed
        /// postfix. Does nothing if the method was not found or inv is null.
        /// </summary>
        public static void Cambiado(Inventory inv)
        {
            if (Cambio == null || inv == null)
                return;
            Cambio.Invoke(inv, Cambio.GetParameters()
                .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                .ToArray());
        }

        /// <summary>
        /// True only when no console, focused chat, text input box or menu is showing, so hotkeys
        /// do not fire while the player is typing.
        /// </summary>
        public static bool PuedeTeclear()
        {
            return !Console.IsVisible()
                && !(Chat.instance != null && Chat.instance.HasFocus())
                && !TextInput.IsVisible()
                && !Menu.IsVisible();
        }

        public static void Aviso(string t)
        {
            // Does nothing when there is no local player.
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, t);
        }

        public static string Nombre(ItemDrop.ItemData it)
        {
            // Turns the item's name token into display text for the current language.
            return Localization.instance.Localize(it.m_shared.m_name);
        }
    }
}
