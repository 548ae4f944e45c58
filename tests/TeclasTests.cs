/*
 * Drives the key bindings through "keys" orders and checks the messages, grid contents and the
 * marker children on slot objects. The tests cover sorting the backpack and an open chest, slot
 * locks that survive a relog, a timed item search, storing items into nearby chests, and saving
 * and putting on gear sets.
 */
using System.Linq;
using Inventario;
using UnityEngine;
using Xunit;

/// <summary>
/// Sort, locks, search, store in chests and gear sets.
/// </summary>
public class TeclasTests : Base
{
    /// <summary>
    /// True only if the slot has that marker child and it is active.
    /// </summary>
    private static bool Marca(string slot, string marca) =>
        Ver(slot).transform.Find(marca) is Transform t && t.gameObject.activeSelf;

    [Fact]
    public void Sort_MergesAndOrdersTheBackpackAroundRowZeroAndLocks()
    {
        O("give Wood 70", "give Resin 5", "give Berries 5", "give Club", "give Trophy");
        Inv.GetItemAt(0, 3).m_stack = 30;
        Inv.GetItemAt(1, 3).m_stack = 40;
        // The stacks are set to Wood 30 and 40, and the slot locked is (3,3), holding the Berries.
        O("open", "hover 3 3", "keys L");
        string salida = O("keys O");
        Assert.Contains("» Backpack sorted", salida);
        Assert.Equal("Club", En(0, 0));
        // Sorting merges 30 + 40 into Wood 50 and Wood 20 and orders row 1, while the locked
        // Berries stay at (3,3).
        Assert.Equal(new[] { "Resin 5", "Wood 50", "Wood 20", "Trophy 1" }, new[] { En(0, 1), En(1, 1), En(2, 1), En(3, 1) });
        Assert.Equal("Berries 5", En(3, 3));
    }

    [Fact]
    public void Sort_WithShiftSortsTheOpenChestAndRowZeroWhenAsked()
    {
        // With this setting, a plain sort also rearranges row zero.
        Con("IncluirBarra1a8", "true");
        O("chest Wood 5 3", "give Club", "give Club", "give Berries 5", "open chest", "put 0 0 4 1");
        string salida = O("keys LeftShift O");
        Assert.Contains("» Chest sorted", salida);
        Assert.Contains("C 0|Club         |Wood 5       |.", salida);
        O("keys O");
        Assert.Equal("Club", En(0, 0));
        Assert.Equal("Berries 5", En(1, 0));
    }

    [Fact]
    public void Lock_TogglesOnBackpackSlotsShowsAndSurvivesRelog()
    {
        // Hovering selects the slot, and L toggles its lock, with the padlock marker following the
        // state.
        Assert.Contains("» Slot locked", O("open", "hover 2 1", "keys L"));
        Assert.True(Marca("slot 2,1", "pi_candado"));
        Assert.Contains("» Slot unlocked", O("keys L"));
        Assert.False(Marca("slot 2,1", "pi_candado"));

        O("keys L", "relog");
        Assert.True(Marca("slot 2,1", "pi_candado"));
        // Row 4 cells cannot be locked, so no message appears.
        Assert.DoesNotContain("»", O("hover 2 4", "keys L"));
    }

    [Fact]
    public void Search_MarksMatchesInBackpackAndChestForTwentySeconds()
    {
        O("chest Wood 5 3", "give Wood 5", "give Stone 5", "open chest", "keys J");
        // While the search box takes typing, O does not sort.
        Assert.DoesNotContain("»", O("keys O"));
        O("type wood");
        Assert.True(Marca("slot 0,3", "pi_busca"));
        Assert.False(Marca("slot 1,3", "pi_busca"));
        // One Wood match in the backpack and one in the chest.
        Assert.True(Object.FindObjectsOfType<InventoryElement>().Count(e => e.transform.Find("pi_busca") is Transform t && t.gameObject.activeSelf) == 2);

        O("wait 21");
        Assert.False(Marca("slot 0,3", "pi_busca"));
        // Clearing the search text removes the marks early.
        O("keys J", "type wood", "keys J", "type");
        Assert.False(Marca("slot 0,3", "pi_busca"));
    }

    [Fact]
    public void Store_SendsUnlockedItemsToOwnAndNetworkChestsThatHoldThem()
    {
        O("chest Wood 5 6", "chest Stone 5 20", "chest Wood 5 8 other", "give Wood 20", "give Stone 20", "give Resin 5");
        // The lock lands on the Resin at (2,3).
        O("open", "hover 2 3", "keys L", "close");
        Assert.Contains("» Stored 2 items in 2 chests", O("keys K"));
        Container[] cofres = Object.FindObjectsOfType<Container>().OrderBy(c => c.transform.position.x).ToArray();
        // Wood and Stone each reach 25 in the chest already holding them, while one chest keeps
        // its 5.
        Assert.Equal(new[] { 25, 5, 25 }, cofres.Select(c => c.GetInventory().GetAllItems().Sum(i => i.m_stack)));
        // Only the two chests that received items are saved.
        Assert.Equal(new[] { true, false, true }, cofres.Select(c => c.m_saved.Length > 0));
        Assert.Equal("Resin 5", En(2, 3));
        Assert.Contains("» No nearby chest has what you carry", O("keys K"));
    }

    [Fact]
    public void Sets_SaveWornPiecesAndPutThemBackAfterRelog()
    {
        O("give Helmet", "give ChestPiece", "give BronzeHelmet", "give BronzeChest", "equip Helmet", "equip ChestPiece");
        // The set stores the two worn pieces; Alt with a number key later puts them back on.
        Assert.Contains("» Set 1 saved (2 pieces)", O("keys LeftControl LeftAlt Alpha1"));
        O("equip BronzeHelmet", "equip BronzeChest", "relog");
        Assert.Contains("» Set 1 equipped", O("keys LeftAlt Alpha1"));
        // After the relog the set swaps the bronze pieces back out for the saved ones.
        Assert.Equal(new[] { "ChestPiece", "Helmet" }, Inv.GetEquippedItems().Select(i => i.m_dropPrefab.name).OrderBy(n => n));
        Assert.Contains("» Set 2 is empty", O("keys LeftAlt Alpha2"));
    }
}
