/*
 * Checks loading, extra backpack rows, auto-fill, worn gear slots and ammo slots by reading the
 * config file, the list of Harmony-patched methods and cell contents through En. The layouts used
 * are 8 cells wide. Row 4 holds gear and food slots, row 5 holds the ammo slots, and auto-fill
 * uses only rows 0 to 3.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

/// <summary>
/// Loading, rows, auto-fill, worn gear and ammo.
/// </summary>
public class FilasTests : Base
{
    [Fact]
    public void Load_WritesSettingsAppliesPatchesAndReadsEditedValues()
    {
        string cfg = File.ReadAllText(Path.Combine(Carpeta, "BepInEx", "config", "tuusuario.inventario.cfg"));
        // Counts only setting lines, skipping comment lines, so 19 settings must be written.
        Assert.Equal(19, cfg.Split('\n').Count(l => !l.StartsWith("#") && l.Contains(" = ")));
        Assert.Contains("## Extra backpack rows", cfg);
        // Sorted, so the set of exactly ten patched methods is compared regardless of patch order.
        Assert.Equal(new[] { "Humanoid.EquipItem", "Humanoid.UnequipItem", "Inventory.Changed", "Inventory.FindEmptySlot", "Inventory.GetEmptySlots",
            "Inventory.HaveEmptySlot", "InventoryGrid.UpdateGui", "Player.Load", "Player.OnSpawned", "Player.SetInventorySize" },
            Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n));

        // After the restart one extra row raises the default height of 6 to 7.
        Con("FilasExtra", "1");
        Assert.Equal(7, Inv.GetHeight());
    }

    [Fact]
    public void Rows_AreSavedKeptOnRelogAndShrinkingMovesItemsUp()
    {
        Assert.Equal((8, 6), (Inv.GetWidth(), Inv.GetHeight()));
        O("rows 5", "give Wood 50", "relog");
        Assert.Equal(7, Inv.GetHeight());
        // The Wood saved at (0,4) is found there again after the relog.
        Assert.Equal("Wood 50", En(0, 4));

        O("rows 2");
        Assert.Equal(4, Inv.GetHeight());
        // Shrinking to height 4 moves the Wood up to (0,0) instead of losing it.
        Assert.Equal("Wood 50", En(0, 0));
    }

    [Fact]
    public void Load_KeepsItemsSavedPastTheDefaultHeight()
    {
        // 3600 Stone makes 72 stacks of 50, and all of them load back after the relog.
        O("rows 9", "give Stone 3600", "relog");
        Assert.Equal(72, Inv.GetAllItems().Count);
        Assert.Equal("Stone 50", En(7, 0));
    }

    [Fact]
    public void AutoFill_UsesBackpackRowsOnlyAndRefusesWhenTheyAreFull()
    {
        // 1600 Stone is 32 stacks of 50, filling all 32 backpack cells (8 by 4), so the Wood gets
        // no cell.
        string salida = O("give Stone 1600", "give Wood 1");
        Assert.Contains("Picked up 0 of 1", salida);
        Assert.All(Inv.GetAllItems(), i => Assert.True(i.m_gridPos.y < 4));
        Assert.Equal(32, Inv.GetAllItems().Count);
        Assert.False(Inv.HaveEmptySlot());
        // The patched empty-slot queries report none even though rows past 3 exist.
        Assert.Equal(0, Inv.GetEmptySlots());
    }

    [Fact]
    public void Equip_MovesWornGearToItsSlotSwappingWhatStoodThere()
    {
        O("give Cape", "give Stone 10", "rows 4");
        // Cape sits at (0,3) and Stone at (1,3); the Stone is put straight into the cloak cell at
        // (3,4).
        Inv.GetItemAt(1, 3).m_gridPos = new Vector2i(3, 4);
        O("equip Cape");
        Assert.Equal("Cape", En(3, 4));
        Assert.True(Inv.GetItemAt(3, 4).m_equipped);
        // Equipping swaps the two: the Cape takes (3,4) and the Stone goes back to the Cape's
        // cell.
        Assert.Equal("Stone 10", En(0, 3));
    }

    [Fact]
    public void Move_IntoFixedSlotsFollowsTheirRules()
    {
        O("give Leggings", "give Stone 10", "give Arrow 20", "give Berries 5");
        // Dropping Leggings on the legs cell (2,4) equips them.
        O("move 0 3 2 4");
        Assert.True(Inv.GetItemAt(2, 4).m_equipped);

        // Stone dropped on the head cell lands at (0,0) instead, and a food cell turns it away,
        // leaving it at (0,0).
        O("move 1 3 0 4", "move 0 0 6 4");
        Assert.Equal("Stone 10", En(0, 0));
        Assert.Null(En(0, 4));
        Assert.Null(En(6, 4));

        // Arrows dropped on a food cell end up in the first ammo cell (0,5), while Berries are
        // accepted at (7,4).
        O("move 2 3 5 4", "move 3 3 7 4");
        Assert.Equal("Arrow 20", En(0, 5));
        Assert.Equal("Berries 5", En(7, 4));

        // A non-ammo item is refused by the ammo row and stays put.
        O("move 0 0 1 5");
        Assert.Equal("Stone 10", En(0, 0));
    }

    [Fact]
    public void Move_AmmoPastTheAmmoSlotsLeavesTheRow()
    {
        // With two ammo slots, (1,5) is the last one, and moving to (2,5) sends the Arrows back to
        // (0,0).
        Con("RanurasMunicion", "2");
        O("give Arrow 20", "move 0 3 1 5");
        Assert.Equal("Arrow 20", En(1, 5));
        O("move 1 5 2 5");
        Assert.Equal("Arrow 20", En(0, 0));
    }

    [Fact]
    public void EquipAmmo_TakesTheFirstFreeAmmoSlotOrStaysWhenAllAreTaken()
    {
        // The second stack sits in (0,5), so equipping Arrows takes the next free ammo cell,
        // (1,5).
        O("give Arrow 100", "give Arrow 100", "move 1 3 0 5", "equip Arrow");
        Assert.True(Inv.GetItemAt(1, 5).m_equipped);

        // With all three ammo cells full, the new stack at (0,3) is equipped where it stands.
        O("give Arrow 100", "move 0 3 2 5", "give Arrow 100");
        J.Jugador.EquipItem(Inv.GetItemAt(0, 3));
        Assert.True(Inv.GetItemAt(0, 3).m_equipped);
    }
}
