/*
 * Moves the player's equipment row and ammo row out of the backpack grid into framed panels beside
 * it, after every grid refresh. ParchePaneles runs after InventoryGrid.UpdateGui and, when Activos
 * allows it, passes the grid's element list to Colocar. Colocar builds the equipment and quick
 * panels once and keeps them in static fields. It rebuilds the ammo panel whenever
 * Equipo.HuecosMunicion changes, then reparents and places the matching slot elements and hides
 * the rest of those rows. Crear must bind the settings first, because Colocar reads X and Y
 * directly.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Inventario {
    // Equipo y acceso rapido en paneles a la derecha de la mochila.
    internal static class Paneles {
        /// <summary>
        /// Bound by Crear; Activos treats a null Lateral as off, so no panels appear until Crear
        /// has run.
        /// </summary>
        public static ConfigEntry<bool> Lateral;
        /// <summary>
        /// Read only when the equipment and quick panels are first built, so later changes do not
        /// move panels that already exist.
        /// </summary>
        public static ConfigEntry<float> X, Y;

        /// <summary>
        /// Inner margin of every panel, on all four sides.
        /// </summary>
        private const float Pad = 14f;
        private const float Etiq = 18f;
        /// <summary>
        /// Horizontal gap between the two slot columns of the equipment panel.
        /// </summary>
        private const float Hueco = 10f;

        public static void Crear(ConfigFile c) {
            Lateral = c.Bind("1. General", "PanelesLaterales", true,
                "Equipment and quick access in panels to the right of the backpack, false = as one more backpack row (Equipo y acceso rápido en paneles a la derecha de la mochila).");
            X = c.Bind("1. General", "PanelesX", 660f,
                "Horizontal position of the panels relative to the backpack (Posición horizontal de los paneles).");
            Y = c.Bind("1. General", "PanelesY", 0f,
                "Vertical position of the panels relative to the backpack (Posición vertical de los paneles).");
        }

        /// <summary>
        /// Panels apply only to the player's inventory, and only when it has at least six rows.
        /// </summary>
        public static bool Activos(Inventory inv) =>
            Lateral != null && Lateral.Value && Equipo.EsDelJugador(inv) && inv.GetHeight() >= 6;

        // Nombres de las cinco piezas: Cabeza, Pecho, Piernas, Hombros (capa) y Utilidad.
        private static string NombreEquipo(int i) {
            switch (i) {
                case 0: return Txt.T("Cabeza", "Head");
                case 1: return Txt.T("Pecho", "Chest");
                case 2: return Txt.T("Piernas", "Legs");
                case 3: return Txt.T("Hombros", "Cloak");
                default: return Txt.T("Utilidad", "Utility");
            }
        }

        // Marco de los paneles: se clona el fondo del inventario para llevar sus mismos bordes.

        private static RectTransform _equipo, _rapido, _municion;
        /// <summary>
        /// Slot count the current ammo panel was built for; -1 forces a build on the first call.
        /// </summary>
        private static int _municionHecha = -1;

        // Etiquetas de los paneles clonadas del molde.
        private static readonly List<TMP_Text> _etiquetas = new List<TMP_Text>();

        /// <summary>
        /// Anchor and pivot are both the parent's top-left corner, so pos is the offset of the
        /// panel's top-left corner and tam is its size.
        /// </summary>
        private static RectTransform Panel(RectTransform padre, string nombre, Vector2 pos, Vector2 tam) {
            Transform original = padre.Find("Bkg");
            GameObject go;
            if (original != null) {
                go = Object.Instantiate(original.gameObject, padre);
                // Children and extra components are removed so the clone keeps only the framed
                // look of Bkg; Destroy is deferred to the end of the frame, so looping over the
                // children while destroying them works.
                foreach (Transform h in go.transform) Object.Destroy(h.gameObject);
                foreach (Component comp in go.GetComponents<Component>())
                    if (!(comp is RectTransform) && !(comp is Image) && !(comp is CanvasRenderer))
                        Object.Destroy(comp);
            } else {
                go = new GameObject(nombre, typeof(RectTransform), typeof(Image));
                go.transform.SetParent(padre, false);
                go.GetComponent<Image>().color = new Color(0.25f, 0.17f, 0.1f, 0.9f);
            }
            go.name = nombre;
            // As first sibling the frame is drawn behind the rest of the player panel's content.
            go.transform.SetAsFirstSibling();
            var rt = (RectTransform)go.transform;
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = tam;
            var img = go.GetComponent<Image>();
            // A frame that caught raycasts would block clicks on the slots placed over it.
            if (img != null) img.raycastTarget = false;
            return rt;
        }

        // Etiqueta centrada sobre una ranura, como clon del texto del molde.
        private static TMP_Text Etiqueta(RectTransform panel, TMP_Text molde, string texto, Vector2 centro) {
            // Cloning an element's amount text keeps the game's font and styling; the template may
            // be inactive or disabled, hence the explicit enabling below.
            GameObject go = Object.Instantiate(molde.gameObject, panel);
            go.name = "pi_nombre";
            go.SetActive(true);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = centro;
            rt.sizeDelta = new Vector2(90f, Etiq);
            TMP_Text t = go.GetComponent<TMP_Text>();
            t.enabled = true;
            t.text = texto;
            t.alignment = TextAlignmentOptions.Center;
            t.fontSize = 15f;
            t.color = new Color(1f, 0.82f, 0.45f, 1f);
            t.raycastTarget = false;
            _etiquetas.Add(t);
            return t;
        }

        // Hueco vacío de la ranura: fondo semitransparente del tamaño del slot.
        private static void Fondo(RectTransform panel, Vector2 centro, float s) {
            var go = new GameObject("pi_fondo", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(panel, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = centro;
            // Six units smaller than the slot pitch, e.g. 64 by 64 when s is 70, so the background
            // leaves a margin around the slot.
            rt.sizeDelta = new Vector2(s - 6f, s - 6f);
            var img = go.GetComponent<Image>();
            img.color = new Color(0f, 0f, 0f, 0.38f);
            img.raycastTarget = false;
        }

        // Centro de la ranura x del panel de equipo: las tres primeras en una columna, bajo
        // su etiqueta, y las dos restantes en una segunda columna desplazada media fila.
        private static Vector2 CentroEquipo(int x, float s) {
            // With s = 70, esp is 88: slots 0 to 2 sit at x 49 and y -67, -155 and -243, while
            // slots 3 and 4 sit at x 129 and y -111 and -199, halfway between the rows of the
            // first column.
            float esp = Etiq + s;
            if (x < 3) return new Vector2(Pad + s / 2f, -(32f + x * esp + s / 2f));
            int f = x - 3;
            return new Vector2(Pad + s + Hueco + s / 2f, -(32f + (f + 0.5f) * esp + s / 2f));
        }

        // Centro de la ranura i en una fila de ranuras (panel rápido o de munición).
        private static Vector2 CentroRapido(int i, float s) =>
            new Vector2(Pad + i * (s + 6f) + s / 2f, -(32f + s / 2f));

        public static void Colocar(InventoryGrid grid, List<InventoryElement> lista, Inventory inv) {
            // m_player is private, so it is read by reflection; without the player panel there is
            // nowhere to place the panels, and nothing changes.
            RectTransform pl = InventoryGui.instance != null
                ? AccessTools.Field(typeof(InventoryGui), "m_player").GetValue(InventoryGui.instance) as RectTransform : null;
            if (pl == null) return;

            // The grid's slot pitch sizes every panel, background and slot position below.
            float s = grid.m_elementSpace;
            int fe = Equipo.Fila(inv), ancho = inv.GetWidth();
            var pos = new Vector2(X.Value, Y.Value);
            var board = AccessTools.Field(typeof(InventoryGrid), "m_gridRoot").GetValue(grid) as RectTransform;

            // Unity's null test is also true for a destroyed object, so the panels are built again
            // if they were destroyed.
            if (_equipo == null) {
                _etiquetas.Clear();
                // With s = 70 the equipment panel is 178 by 292 and the quick panel 250 by 116;
                // the quick panel's x offset of 178 - 250 = -72 aligns their right edges, and it
                // starts 8 below the equipment panel.
                var sz0 = new Vector2(2 * Pad + 2 * s + Hueco, 2 * Pad + 3 * (Etiq + s));
                var sz1 = new Vector2(2 * Pad + Equipo.Rapidos * s + 12f, 2 * Pad + Etiq + s);
                _equipo = Panel(pl, "pi_panel_equipo", pos, sz0);
                _rapido = Panel(pl, "pi_panel_rapido", pos + new Vector2(sz0.x - sz1.x, -sz0.y - 8f), sz1);

                // Backgrounds are created before any slot is moved in, so the slots, added later
                // as children, draw on top of them.
                for (int x = 0; x < Equipo.Huecos; x++) Fondo(_equipo, CentroEquipo(x, s), s);
                for (int i = 0; i < Equipo.Rapidos; i++) Fondo(_rapido, CentroRapido(i, s), s);

                TMP_Text molde = null;
                // The first element with an amount text serves as the label template; without one
                // the panels get no labels.
                foreach (InventoryElement te in lista) if (te != null && te.m_amount != null) { molde = te.m_amount; break; }
                if (molde != null) {
                    for (int x = 0; x < Equipo.Huecos; x++)
                        Etiqueta(_equipo, molde, NombreEquipo(x), CentroEquipo(x, s) + new Vector2(0, s / 2f + 9f));
                    TMP_Text et = Etiqueta(_rapido, molde, Txt.T("Comida", "Food"), new Vector2(sz1.x / 2f, -19f));
                    ((RectTransform)et.transform).sizeDelta = new Vector2(sz1.x, Etiq);
                }
            }

            // El panel de munición se rehace cuando cambia el número de huecos.
            int nm = Equipo.HuecosMunicion;
            // While nm is 0 this branch is entered on every call, but it only sets the same fields
            // again.
            if (_municion == null || _municionHecha != nm) {
                if (_municion != null) {
                    // The slots placed in the old panel go back to the grid root first, or they
                    // would be destroyed with it while the grid still lists them.
                    foreach (InventoryElement te in lista)
                        if (te != null && te.transform.parent == _municion) te.transform.SetParent(board, false);
                    Object.Destroy(_municion.gameObject);
                }
                _municion = null;
                _municionHecha = nm;
                if (nm > 0) {
                    // For nm = 2 and s = 70 the width is 28 + 140 + 6 = 174, matching the s + 6
                    // spacing of CentroRapido.
                    var tamM = new Vector2(2 * Pad + nm * s + (nm - 1) * 6f, 2 * Pad + Etiq + s);
                    // Bajo el panel rápido y alineado con su borde derecho.
                    Vector2 pr = _rapido.anchoredPosition;
                    _municion = Panel(pl, "pi_panel_municion",
                        new Vector2(pr.x + _rapido.sizeDelta.x - tamM.x, pr.y - _rapido.sizeDelta.y - 8f), tamM);
                    for (int i = 0; i < nm; i++) Fondo(_municion, CentroRapido(i, s), s);
                    TMP_Text molde = null;
                    foreach (InventoryElement te in lista) if (te != null && te.m_amount != null) { molde = te.m_amount; break; }
                    if (molde != null) {
                        TMP_Text et = Etiqueta(_municion, molde, Txt.T("Munición", "Ammo"), new Vector2(tamM.x / 2f, -19f));
                        // The ammo label stays out of the list because its panel is destroyed on a
                        // rebuild, which would leave a destroyed text in it.
                        _etiquetas.Remove(et);
                        ((RectTransform)et.transform).sizeDelta = new Vector2(tamM.x, Etiq);
                    }
                }
            }

            // In the ammo row the first nm slots go into the ammo panel and the rest are hidden; a
            // negative row makes every index fail the bounds check.
            int fm = Equipo.FilaMunicion(inv);
            for (int x = 0; x < ancho; x++) {
                int i = fm * ancho + x;
                if (i < 0 || i >= lista.Count || lista[i] == null) continue;
                InventoryElement te = lista[i];
                if (_municion == null || x >= nm) { te.gameObject.SetActive(false); continue; }
                // Reactivates a slot hidden on an earlier call, e.g. after the ammo slot count
                // grew.
                if (!te.gameObject.activeSelf) te.gameObject.SetActive(true);
                var rt = (RectTransform)te.transform;
                // Passing false keeps the local values, which are then overwritten with a top-left
                // anchor and a centred pivot to match the centres from CentroRapido.
                if (rt.parent != _municion) rt.SetParent(_municion, false);
                rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = CentroRapido(x, s);
            }

            for (int x = 0; x < ancho; x++) {
                int i = fe * ancho + x;
                if (i < 0 || i >= lista.Count || lista[i] == null) continue;
                InventoryElement te = lista[i];
                // Slots 0 to 4 of the equipment row go to the equipment panel and 5 to 7 to the
                // quick panel; with a row width of 10, slots 8 and 9 are hidden.
                bool equipo = x < Equipo.Huecos;
                bool rpd = !equipo && x - Equipo.PrimerRapido < Equipo.Rapidos;
                RectTransform destino = equipo ? _equipo : (rpd ? _rapido : null);
                if (destino == null) { te.gameObject.SetActive(false); continue; }
                var rt = (RectTransform)te.transform;
                if (rt.parent != destino) rt.SetParent(destino, false);
                rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = equipo ? CentroEquipo(x, s) : CentroRapido(x - Equipo.PrimerRapido, s);
                // La etiqueta del nombre sólo estorba aquí: el panel ya lleva la suya.
                Transform rotulo = te.transform.Find("pi_etiqueta");
                if (rotulo != null) rotulo.gameObject.SetActive(false);
            }

            // The grid root's height is cut to fe rows, e.g. 280 for fe = 4 and s = 70, so it
            // covers only the rows above the equipment row.
            if (board != null) board.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, fe * s);
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class ParchePaneles {
        private static readonly FieldInfo Elementos = AccessTools.Field(typeof(InventoryGrid), "m_elements");

        /// <summary>
        /// Lower priority makes this postfix run after normal-priority postfixes on UpdateGui, so
        /// its placement is applied after theirs.
        /// </summary>
        [HarmonyPriority(Priority.LowerThanNormal)]
        private static void Postfix(InventoryGrid __instance) {
            Inventory inv = __instance.GetInventory();
            if (!Paneles.Activos(inv)) return;
            var lista = Elementos.GetValue(__instance) as List<InventoryElement>;
            if (lista != null) Paneles.Colocar(__instance, lista, inv);
        }
    }
}
