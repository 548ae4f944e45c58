/*
 * Inspects the built UI by object name: row labels on the grid when side panels are off, the gear,
 * food and ammo panels when they are on, and the quick strip under the hotbar. Settings are
 * changed either through Con before a restart or live through Opciones and Plugin, followed by
 * J.Fotos.
 */
using System.Linq;
using Inventario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Row labels, side panels and the quick strip.
/// </summary>
public class PantallaTests : Base
{
    private static string Texto(Transform t) => t.GetComponent<TMP_Text>().text;

    [Fact]
    public void Labels_WithoutPanelsNameTheEmptyGearSlotsAndTheFoodSlots()
    {
        Con("PanelesLaterales", "false");
        O("give Helmet", "equip Helmet", "open");
        Transform raiz = Ver("Root").transform;
        // Without panels all 48 cells of the 8 by 6 grid stay active.
        Assert.Equal(48, raiz.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Transform[] fila = Enumerable.Range(0, 8).Select(x => raiz.Find("slot " + x + ",4").Find("pi_etiqueta")).ToArray();
        // The worn Helmet fills the head cell, so its label is hidden while the empty cells are
        // named.
        Assert.False(fila[0].gameObject.activeSelf);
        Assert.Equal(new[] { "Chest", "Legs", "Cloak", "Utility", "Food", "Food", "Food" },
            fila.Skip(1).Select(t => t.gameObject.activeSelf ? Texto(t) : null));
    }

    [Fact]
    public void Panels_HoldTheFixedSlotsAndFollowTheAmmoSlotCount()
    {
        O("open");
        Transform equipo = Ver("pi_panel_equipo").transform, rapido = Ver("pi_panel_rapido").transform;
        Assert.All(Enumerable.Range(0, 5), x => Assert.NotNull(equipo.Find("slot " + x + ",4")));
        Assert.Equal(new[] { "Head", "Chest", "Legs", "Cloak", "Utility" }, equipo.Cast<Transform>().Where(t => t.name == "pi_nombre").Select(Texto));
        Assert.All(Enumerable.Range(5, 3), x => Assert.NotNull(rapido.Find("slot " + x + ",4")));
        Assert.Equal("Food", Texto(rapido.Find("pi_nombre")));
        Assert.Equal(3, Ver("pi_panel_municion").transform.Cast<Transform>().Count(t => t.name.StartsWith("slot")));
        Transform raiz = Ver("Root").transform;
        // With panels, only the 32 backpack cells stay on the grid, and its height shrinks to 280.
        Assert.Equal(32, raiz.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Assert.Equal(280f, ((RectTransform)raiz).sizeDelta.y);

        Opciones.Municion.Value = 2;
        J.Fotos(2);
        Assert.Equal(2, Ver("pi_panel_municion").transform.Cast<Transform>().Count(t => t.name.StartsWith("slot") && t.gameObject.activeSelf));
        // Slots hidden when the count shrinks or drops to 0 are not lost with the old panel.
        Opciones.Municion.Value = 0;
        J.Fotos(2);
        Opciones.Municion.Value = 3;
        J.Fotos(2);
        Assert.Equal(3, Ver("pi_panel_municion").transform.Cast<Transform>().Count(t => t.name.StartsWith("slot") && t.gameObject.activeSelf));
    }

    [Fact]
    public void QuickStrip_ShowsFoodAndAmmoUnderTheHotbarAndHidesWhenOff()
    {
        O("give Berries 5", "give Arrow 40", "equip Arrow", "move 0 3 6 4");
        // Six boxes: food cells 5 to 7 map to boxes 0 to 2, and the three ammo cells map to boxes
        // 3 to 5.
        Transform[] cuadros = Ver("InventarioAccesoRapido").transform.Cast<Transform>().ToArray();
        Assert.Equal(6, cuadros.Length);
        // Berries moved to food cell (6,4) show in box 1, and the equipped Arrows, placed in the
        // first ammo cell, show in box 3.
        Assert.Equal(new[] { null, "Berries", null, "Arrow", null, null },
            cuadros.Select(c => c.Find("icon").gameObject.activeSelf ? c.Find("icon").GetComponent<Image>().sprite.name : null));
        Assert.Equal("5", Texto(cuadros[1].Find("amount")));

        // Switching the plugin off live removes the strip entirely, not just hides it.
        Plugin.Activo.Value = false;
        J.Fotos(1);
        Assert.Null(Ver("InventarioAccesoRapido"));
    }
}
