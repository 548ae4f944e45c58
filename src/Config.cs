/*
 * Reshapes the local player's inventory so its two bottom rows are fixed. The second-to-last row
 * holds five worn-gear slots and then three food slots, and the last row starts with the ammo
 * slots, while every row above is ordinary backpack. Patches on sizing, loading and spawning set
 * the height and store the row count on the player. Patches on the game's empty-slot queries keep
 * automatic filling out of the fixed rows. Patches on inventory change, equip and unequip call
 * Ordenar to pull items back into place, and a label patch and a HUD component display the fixed
 * slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Inventario
{
    [BepInPlugin(Guid, Nombre, Version)]
    [BepInIncompatibility("aedenthorn.ExtendedPlayerInventory")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "tuusuario.inventario";
        public const string Nombre = "Inventario";
        public const string Version = "1.2.0";

        /// <summary>
        /// When false, every patch falls through to the game's own code and the quick strip hides
        /// itself.
        /// </summary>
        internal static ConfigEntry<bool> Activo;
        /// <summary>
        /// Dimensionar clamps this to 0-5 and adds it on top of the saved row count.
        /// </summary>
        internal static ConfigEntry<int> FilasExtra;
        /// <summary>
        /// These are read only when the quick strip is built, so a change shows after the strip is
        /// rebuilt. Tamano is clamped to 0.4-1.
        /// </summary>
        internal static ConfigEntry<float> PosX, PosY, Tamano;
        internal static ManualLogSource Log;

        /// <summary>
        /// The config entries are bound before PatchAll and before the components are added,
        /// because every patch and component reads these static entries.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Activo = Config.Bind("1. General", "Activo", true,
                "Equipment row and quick access (Fila de equipo y acceso rápido).");
            FilasExtra = Config.Bind("1. General", "FilasExtra", 0,
                "Extra backpack rows, besides the equipment row (Filas de mochila de más, además de la fila de equipo).");
            PosX = Config.Bind("2. Acceso rápido", "DesplazamientoX", 0f,
                "Moves the quick slots on screen, in pixels, + is right. Default: under the 1-8 bar (Mueve los huecos en pantalla, + derecha).");
            Tamano = Config.Bind("2. Acceso rápido", "TamanoEnPantalla", 0.7f,
                "Size of the food and ammo slots shown under the 1-8 bar, 1 = same as the bar (Tamaño de la comida y la munición bajo la barra 1-8).");
            PosY = Config.Bind("2. Acceso rápido", "DesplazamientoY", 0f,
                "Moves the quick slots on screen, in pixels, + is up (Mueve los huecos en pantalla, + arriba).");
            Opciones.Crear(Config);
            new Harmony(Guid).PatchAll();
            gameObject.AddComponent<AccesoRapido>();
            gameObject.AddComponent<Mejoras>();
            Descargar();
        }

        /// <summary>
        /// Removes children of m_player whose names start with pi_panel_, writes 0 into the player
        /// grid's m_width field, and destroys the InventarioAccesoRapido HUD object.
        /// </summary>
        public void Descargar()
        {
            InventoryGui gui = InventoryGui.instance;
            if (gui != null)
            {
                RectTransform panel = AccessTools.Field(typeof(InventoryGui), "m_player")
                    .GetValue(gui) as RectTransform;
                if (panel != null)
                    foreach (Transform hijo in panel.Cast<Transform>().ToList())
                        if (hijo.name.StartsWith("pi_panel_"))
                            UnityEngine.Object.Destroy(hijo.gameObject);

                InventoryGrid grid = AccessTools.Field(typeof(InventoryGui), "m_playerGrid")
                    .GetValue(gui) as InventoryGrid;
                if (grid != null)
                    AccessTools.Field(typeof(InventoryGrid), "m_width").SetValue(grid, 0);
            }

            GameObject barra = GameObject.Find("InventarioAccesoRapido");
            if (barra != null)
                UnityEngine.Object.Destroy(barra);

            Logger.LogInfo(Nombre + " " + Version + " cargado");
        }
    }

    // =========================================================================
    // Los espacios fijos
    // =========================================================================
    internal static class Equipo
    {
        /// <summary>
        /// Gear slots sit at x 0-4 of the equipment row. Campos, Tipos and Nombre are all indexed
        /// by this same slot number, so their orders must match.
        /// </summary>
        public const int Huecos = 5;        // cabeza, pecho, piernas, capa, utilidad
        /// <summary>
        /// The food slots follow the five gear slots, at x 5 to 7.
        /// </summary>
        public const int PrimerRapido = 5;
        public const int Rapidos = 3;

        /// <summary>
        /// Reflected Player fields holding the item worn in each slot. An entry is null if the
        /// field is not found, and Puesto then returns null for that slot.
        /// </summary>
        private static readonly FieldInfo[] Campos =
        {
            AccessTools.Field(typeof(Player), "m_helmetItem"),
            AccessTools.Field(typeof(Player), "m_chestItem"),
            AccessTools.Field(typeof(Player), "m_legItem"),
            AccessTools.Field(typeof(Player), "m_shoulderItem"),
            AccessTools.Field(typeof(Player), "m_utilityItem"),
        };

        /// <summary>
        /// The item type each gear slot accepts. HuecoDe returns an index into this array.
        /// </summary>
        private static readonly ItemDrop.ItemData.ItemType[] Tipos =
        {
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Utility,
        };

        /// <summary>
        /// Set while Ordenar runs, so that any Changed or EquipItem postfix it triggers returns at
        /// once instead of sorting recursively.
        /// </summary>
        private static bool _ordenando;
        /// <summary>
        /// Set by the Load prefix and cleared only in Dimensionar, so Ordenar does nothing between
        /// loading and the first resize.
        /// </summary>
        public static bool Cargando;   // mientras el jugador se está cargando

        /// <summary>
        /// Any index above 3 gives the utility label.
        /// </summary>
        public static string Nombre(int i)
        {
            switch (i)
            {
                case 0: return Txt.T("Cabeza", "Head");
                case 1: return Txt.T("Pecho", "Chest");
                case 2: return Txt.T("Piernas", "Legs");
                case 3: return Txt.T("Capa", "Cloak");
                default: return Txt.T("Utilidad", "Utility");
            }
        }

        /// <summary>
        /// True only for the local player's own inventory while the mod is active. Every Inventory
        /// patch uses this check to leave chests and other inventories alone.
        /// </summary>
        public static bool EsDelJugador(Inventory inv)
        {
            return inv != null && Plugin.Activo.Value
                && Player.m_localPlayer != null
                && Player.m_localPlayer.GetInventory() == inv;
        }

        /// <summary>
        /// The equipment row is second from the bottom. Example: a height of 6 gives equipment row
        /// 4, ammo row 5 and backpack rows 0-3.
        /// </summary>
        public static int Fila(Inventory inv)
        {
            return inv.GetHeight() - 2;
        }

        // la fila de munición: la última
        public static int FilaMunicion(Inventory inv)
        {
            return inv.GetHeight() - 1;
        }

        // huecos de munición: los primeros de esa fila, y solo esos; en cualquier
        // otro sitio la munición es un objeto corriente
        public static int HuecosMunicion
        {
            // Falls back to 3 while Opciones has not yet bound its entry, and clamps the setting
            // to 0-8. For example, a setting of 12 gives 8.
            get
            {
                return Mathf.Clamp(Opciones.Municion != null ? Opciones.Municion.Value : 3, 0, 8);
            }
        }

        /// <summary>
        /// Any Consumable counts as food for the food slots.
        /// </summary>
        public static bool EsComida(ItemDrop.ItemData it)
        {
            return it != null && it.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
        }

        public static bool EsMunicion(ItemDrop.ItemData it)
        {
            return it != null && (it.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo
                || it.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable);
        }

        /// <summary>
        /// Returns -1 for null and for anything not wearable in the equipment row.
        /// </summary>
        public static int HuecoDe(ItemDrop.ItemData it)
        {
            return it == null ? -1 : Array.IndexOf(Tipos, it.m_shared.m_itemType);
        }

        /// <summary>
        /// Only valid for hueco 0-4.
        /// </summary>
        public static ItemDrop.ItemData Puesto(Player p, int hueco)
        {
            return Campos[hueco]?.GetValue(p) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Searches only backpack rows 0 to Fila-1, never the fixed rows, scanning each row left to
        /// right. With arriba true it starts at row 0; otherwise it starts at the row just above
        /// the equipment row and moves upward. Returns (-1,-1) when the backpack is full. Example:
        /// at height 6 with arriba false, it checks row 3 first, then rows 2, 1 and 0.
        /// </summary>
        public static Vector2i Libre(Inventory inv, bool arriba)
        {
            int fila = Fila(inv);
            for (int k = 0; k < fila; k++)
            {
                int y = arriba ? k : fila - 1 - k;
                for (int x = 0; x < inv.GetWidth(); x++)
                    if (inv.GetItemAt(x, y) == null)
                        return new Vector2i(x, y);
            }
            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Moves every item to where the fixed rows require by rewriting m_gridPos directly. It is
        /// skipped while it is already running, during loading, when the player is dead and when
        /// the mod is off.
        /// </summary>
        public static void Ordenar(Player p)
        {
            if (_ordenando || Cargando || p == null || p.IsDead() || !Plugin.Activo.Value)
                return;

            Inventory inv = p.GetInventory();
            // Grids under 5 rows are left alone.
            if (inv == null || inv.GetHeight() < 5)
                return;

            // The flag is reset in finally, so an exception cannot leave sorting disabled.
            _ordenando = true;
            try
            {
                int fila = Fila(inv);

                // 1) Llevar cada pieza puesta a su sitio, incluso si hay un objeto encima
                for (int hueco = 0; hueco < Huecos; hueco++)
                {
                    ItemDrop.ItemData it = Puesto(p, hueco);
                    if (it == null || !inv.ContainsItem(it))
                        continue;

                    // Each worn piece belongs at x equal to its slot index in the equipment row.
                    Vector2i quiero = new Vector2i(hueco, fila);
                    if (it.m_gridPos == quiero)
                        continue;

                    // Whatever occupies the target slot takes the worn piece's old position. No
                    // free slot is needed, so this works even with a full backpack.
                    ItemDrop.ItemData encima = inv.GetItemAt(hueco, fila);
                    if (encima != null && encima != it)
                        encima.m_gridPos = it.m_gridPos;   // intercambio directo, sin recolocar
                    it.m_gridPos = quiero;
                }

                // 2) Lo que el jugador pone en la fila de equipo: ponérselo, o devolverlo a
                //    la mochila grande.
                for (int x = 0; x < Huecos; x++)
                {
                    ItemDrop.ItemData it = inv.GetItemAt(x, fila);
                    // An item already worn from this slot stays where it is.
                    if (it == null || it == Puesto(p, x))
                        continue;

                    // A matching piece dropped into an empty gear slot is put on. EquipItem
                    // re-enters Ordenar through its postfix, and the _ordenando flag stops that
                    // call.
                    if (HuecoDe(it) == x && Puesto(p, x) == null && p.EquipItem(it, true))
                        continue;   // EquipItem ya lo ha llevado a su hueco

                    // Anything else goes back to the first free backpack slot. With a full
                    // backpack it stays where it is.
                    Vector2i libre = Libre(inv, true);
                    if (libre.x >= 0)
                        it.m_gridPos = libre;
                }

                // 3) Lo que no es comida sale de sus huecos y lo que no es munición de
                //    los suyos; la munición que cae en los de comida va a su fila
                int filaMun = FilaMunicion(inv);
                foreach (ItemDrop.ItemData it in inv.GetAllItems().ToList())
                {
                    // enComida marks a non-food item sitting in food slots x 5-7. enMunicion marks
                    // anything in the ammo row that is not ammo, or ammo beyond the configured
                    // ammo slots. Example: with 3 ammo slots, arrows at x 4 of the ammo row are
                    // moved out.
                    bool enComida = it.m_gridPos.y == fila && it.m_gridPos.x >= PrimerRapido
                        && it.m_gridPos.x < PrimerRapido + Rapidos && !EsComida(it);
                    bool enMunicion = it.m_gridPos.y == filaMun
                        && (!EsMunicion(it) || it.m_gridPos.x >= HuecosMunicion);
                    if (enComida || enMunicion)
                    {
                        Vector2i libre = new Vector2i(-1, -1);
                        // Ammo found in a food slot tries the first empty ammo slot before falling
                        // back to the backpack.
                        if (enComida && EsMunicion(it))
                            for (int h = 0; h < HuecosMunicion; h++)
                                if (inv.GetItemAt(h, filaMun) == null)
                                {
                                    libre = new Vector2i(h, filaMun);
                                    break;
                                }
                        // If no place is free, the item keeps its position.
                        if (libre.x < 0)
                            libre = Libre(inv, true);
                        if (libre.x >= 0)
                            it.m_gridPos = libre;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, and the inventory stays as far as sorting got.
                Plugin.Log.LogWarning("Inventario: ordenar: " + e.Message);
            }
            finally
            {
                _ordenando = false;
            }
        }

        /// <summary>
        /// Sets the height to the real backpack rows, plus the extra rows, plus the two fixed rows.
        /// Example: 4 saved rows with FilasExtra 1 give 4 + 1 + 2 = 7, so the equipment row is 5
        /// and the ammo row is 6.
        /// </summary>
        public static void Dimensionar(Player p, int filasDeVerdad)
        {
            Inventory inv = p.GetInventory();
            int alto = Mathf.Clamp(filasDeVerdad, 1, 9) + Mathf.Clamp(Plugin.FilasExtra.Value, 0, 5) + 2;

            inv.SetHeight(alto);

            // Los objetos de la fila desaparecida o del ancho recortado se recolocan.
            foreach (ItemDrop.ItemData it in inv.GetAllItems().ToList())
                if (it.m_gridPos.y >= alto || it.m_gridPos.x >= inv.GetWidth())
                {
                    Vector2i libre = Libre(inv, true);
                    if (libre.x >= 0)
                        it.m_gridPos = libre;
                }

            if (InventoryGui.instance != null)
                InventoryGui.instance.SetInventorySize(Paneles.Lateral.Value ? alto - 2 : alto);

            // Cargando must be cleared before Ordenar is called, because Ordenar returns at once
            // while it is set.
            Cargando = false;
            Ordenar(p);

        }
    }

    [HarmonyPatch(typeof(Player), "SetInventorySize")]
    internal static class ParcheTamano
    {
        /// <summary>
        /// Player's AddUniqueKeyValue, used to store the row count under "invrows". If the method
        /// is not found, nothing is saved.
        /// </summary>
        private static readonly MethodInfo Guardar = AccessTools.Method(typeof(Player), "AddUniqueKeyValue");

        /// <summary>
        /// Replaces the game's resizing. The requested rows are clamped to 0-9, saved, and passed
        /// to Dimensionar, which clamps them again to 1-9. Returning false skips the original
        /// method.
        /// </summary>
        private static bool Prefix(Player __instance, int rows)
        {
            if (!Plugin.Activo.Value)
                return true;

            int v = Mathf.Clamp(rows, 0, 9);
            Guardar?.Invoke(__instance, new object[] { "invrows", v.ToString() });
            Equipo.Dimensionar(__instance, v);
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "Load")]
    internal static class ParcheCarga
    {
        /// <summary>
        /// Marks loading so Ordenar stays idle. It also makes the grid at least 15 rows high while
        /// the saved inventory is read; Dimensionar later sets the real height and relocates
        /// anything beyond it.
        /// </summary>
        private static void Prefix(Player __instance)
        {
            if (Plugin.Activo.Value)
            {
                Equipo.Cargando = true;
                __instance.GetInventory()?.SetHeight(Math.Max(__instance.GetInventory().GetHeight(), 15));
            }
        }
    }

    [HarmonyPatch(typeof(Player), "OnSpawned")]
    internal static class ParcheAparecer
    {
        private static readonly MethodInfo Leer = AccessTools.Method(typeof(Player), "TryGetUniqueKeyValue");

        /// <summary>
        /// After the local player spawns, reads the saved row count back and sizes the inventory,
        /// using 4 rows when no parseable value is stored. The out value of TryGetUniqueKeyValue
        /// comes back in args[1].
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (!Plugin.Activo.Value || __instance != Player.m_localPlayer)
                return;

            int filas = 4;
            object[] args = { "invrows", null };
            if (Leer != null && (bool)Leer.Invoke(__instance, args) && int.TryParse(args[1] as string, out int g))
                filas = g;
            Equipo.Dimensionar(__instance, filas);
        }
    }

    // =========================================================================
    // El juego rellena solo
    // =========================================================================
    [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
    internal static class ParcheHuecoLibre
    {
        /// <summary>
        /// Automatic placement in the player's inventory only ever receives a backpack slot.
        /// topFirst selects the scan direction in Libre.
        /// </summary>
        private static bool Prefix(Inventory __instance, bool topFirst, ref Vector2i __result)
        {
            if (!Equipo.EsDelJugador(__instance))
                return true;
            __result = Equipo.Libre(__instance, topFirst);
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), "HaveEmptySlot")]
    internal static class ParcheHayHueco
    {
        private static bool Prefix(Inventory __instance, ref bool __result)
        {
            if (!Equipo.EsDelJugador(__instance))
                return true;
            // Free fixed slots do not count, so the game treats the inventory as full once the
            // backpack rows are full.
            __result = Equipo.Libre(__instance, true).x >= 0;
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), "GetEmptySlots")]
    internal static class ParcheHuecosLibres
    {
        // Solo cuentan los huecos de la mochila; los fijos no.
        private static bool Prefix(Inventory __instance, ref int __result)
        {
            if (!Equipo.EsDelJugador(__instance))
                return true;

            int n = 0;
            int fila = Equipo.Fila(__instance);
            for (int y = 0; y < fila; y++)
                for (int x = 0; x < __instance.GetWidth(); x++)
                    if (__instance.GetItemAt(x, y) == null)
                        n++;
            __result = n;
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), "Changed")]
    internal static class ParcheCambio
    {
        /// <summary>
        /// Every change to the player's inventory re-sorts it. A Changed raised while Ordenar is
        /// already running is ignored by its guard.
        /// </summary>
        private static void Postfix(Inventory __instance)
        {
            if (Equipo.EsDelJugador(__instance))
                Equipo.Ordenar(Player.m_localPlayer);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    internal static class ParcheEquipar
    {
        /// <summary>
        /// Equipping can move an item into or out of the gear slots, so the row is re-sorted
        /// afterwards.
        /// </summary>
        private static void Postfix(Humanoid __instance)
        {
            if (__instance == Player.m_localPlayer)
                Equipo.Ordenar(Player.m_localPlayer);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
    internal static class ParcheQuitar
    {
        private static void Postfix(Humanoid __instance)
        {
            if (__instance == Player.m_localPlayer)
                Equipo.Ordenar(Player.m_localPlayer);
        }
    }

    // =========================================================================
    // Una etiqueta con el nombre de cada hueco de la fila de equipo
    // =========================================================================
    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class ParcheNombres
    {
        private static readonly FieldInfo Elementos = AccessTools.Field(typeof(InventoryGrid), "m_elements");

        /// <summary>
        /// Labels the first eight slots of the equipment row each time the player grid redraws. It
        /// does nothing when Paneles.Activos is true for this inventory.
        /// </summary>
        private static void Postfix(InventoryGrid __instance)
        {
            Inventory inv = __instance.GetInventory();
            if (!Equipo.EsDelJugador(inv) || Paneles.Activos(inv))
                return;

            List<InventoryElement> elementos = Elementos.GetValue(__instance) as List<InventoryElement>;
            if (elementos == null)
                return;

            int fila = Equipo.Fila(inv);
            int ancho = inv.GetWidth();
            for (int x = 0; x < Math.Min(Equipo.PrimerRapido + Equipo.Rapidos, ancho); x++)
            {
                // Elements are read as laid out row by row, so slot (x, fila) is element
                // fila*width+x. For example, width 8, row 4, x 2 is element 34. Out-of-range or
                // missing elements are skipped.
                int i = fila * ancho + x;
                if (i < 0 || i >= elementos.Count || elementos[i] == null)
                    continue;

                InventoryElement el = elementos[i];
                Transform etiqueta = el.transform.Find("pi_etiqueta");
                // The label is created once per element by cloning its amount text and naming the
                // copy pi_etiqueta, so later redraws find and reuse it.
                if (etiqueta == null)
                {
                    if (el.m_amount == null)
                        continue;

                    GameObject copia = UnityEngine.Object.Instantiate(el.m_amount.gameObject, el.transform);
                    copia.name = "pi_etiqueta";
                    etiqueta = copia.transform;

                    RectTransform rt = (RectTransform)etiqueta;
                    // The label stretches across the top of the slot, 14 units tall and 1 unit
                    // below the top edge.
                    rt.anchorMin = new Vector2(0f, 1f);
                    rt.anchorMax = new Vector2(1f, 1f);
                    rt.pivot = new Vector2(0.5f, 1f);
                    rt.anchoredPosition = new Vector2(0f, -1f);
                    rt.sizeDelta = new Vector2(0f, 14f);

                    TMP_Text t = copia.GetComponent<TMP_Text>();
                    t.alignment = TextAlignmentOptions.Top;
                    t.fontSize = 11f;
                    t.color = new Color(1f, 0.85f, 0.45f, 0.9f);
                }

                // Gear slots show their slot name only while empty. Food slots keep their label
                // even when filled.
                etiqueta.GetComponent<TMP_Text>().text = x < Equipo.Huecos ? Equipo.Nombre(x) : Txt.T("Comida", "Food");
                etiqueta.gameObject.SetActive(inv.GetItemAt(x, fila) == null || x >= Equipo.Huecos);
            }
        }
    }

    // =========================================================================
    // Barra de acceso rápido propia: la comida y la munición, bajo la barra
    // 1-8 del juego.
    // =========================================================================
    internal class AccesoRapido : MonoBehaviour
    {
        private static readonly MethodInfo TomaEntrada = AccessTools.Method(typeof(Player), "TakeInput");

        private RectTransform _raiz;
        private readonly List<GameObject> _cuadros = new List<GameObject>();
        /// <summary>
        /// The ammo slot count the strip was built for. The starting value of -1 forces the first
        /// build.
        /// </summary>
        private int _hechos = -1;

        /// <summary>
        /// With no local player, or with the mod off, the strip is hidden.
        /// </summary>
        private void Update()
        {
            Player p = Player.m_localPlayer;
            if (p == null || !Plugin.Activo.Value)
            {
                Mostrar(false);
                return;
            }

            Inventory inv = p.GetInventory();
            if (inv == null || inv.GetHeight() < 5)
                return;

            Dibujar(inv, Equipo.Fila(inv));
        }

        private void Mostrar(bool si)
        {
            if (_raiz != null && _raiz.gameObject.activeSelf != si)
                _raiz.gameObject.SetActive(si);
        }

        private void Dibujar(Inventory inv, int fila)
        {
            Hud hud = Hud.instance;
            if (hud == null)
                return;

            // A change in the ammo slot setting destroys the strip, so it is rebuilt with the new
            // count.
            if (_raiz != null && _hechos != Equipo.HuecosMunicion)
            {
                UnityEngine.Object.Destroy(_raiz.gameObject);
                _raiz = null;
                _cuadros.Clear();
            }

            if (_raiz == null)
            {
                // The strip is built from the hotbar's own element prefab and placed under the
                // hotbar's parent with the same anchors and pivot.
                HotkeyBar barra = hud.GetComponentInChildren<HotkeyBar>(true);
                if (barra == null || barra.m_elementPrefab == null)
                    return;

                GameObject go = new GameObject("InventarioAccesoRapido", typeof(RectTransform));
                _raiz = (RectTransform)go.transform;
                _raiz.SetParent(barra.transform.parent, false);

                RectTransform bar = (RectTransform)barra.transform;
                _raiz.anchorMin = bar.anchorMin;
                _raiz.anchorMax = bar.anchorMax;
                _raiz.pivot = bar.pivot;
                float escala = Mathf.Clamp(Plugin.Tamano.Value, 0.4f, 1f);
                _raiz.localScale = new Vector3(escala, escala, 1f);
                // Sits one element spacing plus 6 units below the hotbar, shifted by the
                // configured offsets.
                _raiz.anchoredPosition = bar.anchoredPosition
                    + new Vector2(Plugin.PosX.Value, -barra.m_elementSpace - 6f + Plugin.PosY.Value);

                _hechos = Equipo.HuecosMunicion;
                _raiz.sizeDelta = new Vector2(barra.m_elementSpace * (Equipo.Rapidos + _hechos) + 20f, bar.sizeDelta.y);
                for (int i = 0; i < Equipo.Rapidos + _hechos; i++)
                {
                    GameObject c = UnityEngine.Object.Instantiate(barra.m_elementPrefab, _raiz);
                    ((RectTransform)c.transform).anchoredPosition = new Vector2(i * barra.m_elementSpace + (i >= Equipo.Rapidos ? 20f : 0f), 0f);
                    _cuadros.Add(c);
                }
            }

            Mostrar(true);
            for (int i = 0; i < _cuadros.Count; i++)
            {
                GameObject g = _cuadros[i];
                // Squares 0-2 read food slots x 5-7 of the equipment row. Later squares read the
                // ammo row from x 0 upward.
                ItemDrop.ItemData it = i >= Equipo.Rapidos
                    ? inv.GetItemAt(i - Equipo.Rapidos, Equipo.FilaMunicion(inv))
                    : inv.GetItemAt(Equipo.PrimerRapido + i, fila);

                // Children are looked up by the prefab's names, and any missing child is skipped.
                Image icono = g.transform.Find("icon")?.GetComponent<Image>();
                TMP_Text cantidad = g.transform.Find("amount")?.GetComponent<TMP_Text>();
                TMP_Text etiqueta = g.transform.Find("binding")?.GetComponent<TMP_Text>();

                if (icono != null)
                {
                    icono.gameObject.SetActive(it != null);
                    if (it != null)
                        icono.sprite = it.GetIcon();
                }
                if (cantidad != null)
                {
                    // The count shows only for stackable items.
                    cantidad.gameObject.SetActive(it != null && it.m_shared.m_maxStackSize > 1);
                    if (it != null)
                        cantidad.text = it.m_stack.ToString();
                }
                if (etiqueta != null)
                    etiqueta.gameObject.SetActive(false);

                // Hotbar-only markers are always hidden on this strip.
                foreach (string no in new[] { "durability", "queued", "selected" })
                {
                    Transform t = g.transform.Find(no);
                    if (t != null)
                        t.gameObject.SetActive(false);
                }
                Transform equipado = g.transform.Find("equiped");
                if (equipado != null)
                    equipado.gameObject.SetActive(it != null && it.m_equipped);
            }
        }
    }
}
