/*
 * Plays a game through text orders and counts warning lines in the collected output, so a message
 * shown twice is caught. The tests check that durability and weight warnings fire once per
 * crossing and re-arm only after the value recovers. They also check that auto-eat takes one item
 * at a time, that messages and labels follow the game language, and that a reload leaves exactly
 * one copy of each built UI object. Con restarts the game on the same folder whenever a test edits
 * a setting.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Durability and weight warnings, auto-eat, language and a clean reload.
/// </summary>
public class AvisosTests : Base
{
    /// <summary>
    /// Counts matching lines, not occurrences, so one line holding the phrase twice still counts
    /// once.
    /// </summary>
    private static int Veces(string texto, string frase) => texto.Split('\n').Count(l => l.Contains(frase));

    [Fact]
    public void Durability_WarnsOnceUntilItRisesAgainAndNotWhenBroken()
    {
        // A wear value of 0.1 shows up in the warning as "(10 %)".
        O("give Helmet", "equip Helmet", "wear Helmet 0.1");
        string salida = O("wait 2", "wait 4");
        Assert.Equal(1, Veces(salida, "» Helmet is about to break! (10 %)"));
        // Raising durability to 0.5 re-arms the warning, so the drop back to 0.1 yields exactly
        // one new warning.
        Assert.Equal(1, Veces(O("wear Helmet 0.5", "wait 2", "wear Helmet 0.1", "wait 2"), "is about to break"));
        // Durability 0 counts as broken, which gets no about-to-break warning at all.
        Assert.Equal(0, Veces(O("wear Helmet 0.5", "wait 2", "wear Helmet 0", "wait 2"), "is about to break"));
    }

    [Fact]
    public void Weight_WarnsOnceAboveNinetyPercentAndReArmsBelowEightyFive()
    {
        // 280 of 300 is about 93 %, above the ninety percent mark.
        Assert.Equal(1, Veces(O("give Stone 140", "wait 4"), "» Almost at max weight (280 / 300)"));
        // Dropping the first stack brings the weight under eighty-five percent, so the next climb
        // past ninety warns again.
        Inv.RemoveItem(Inv.GetItemAt(0, 3));
        Assert.Equal(1, Veces(O("wait 2", "give Stone 50", "wait 2"), "» Almost at max weight"));
        // The weight never falls back below eighty-five here, so the warning stays spent.
        Assert.Equal(0, Veces(O("give Stone 200", "wait 2", "give Stone 1", "wait 2"), "» Almost at max weight"));
    }

    [Fact]
    public void AutoEat_EatsOneFoodAtATimeFromTheFoodSlotsButNoPotion()
    {
        // Move arguments are source x, y then target x, y: Berries, Meat and Potion go to (5,4),
        // (6,4) and (7,4), and one Berry is eaten within the first wait.
        O("give Berries 5", "give Meat 5", "give Potion 2", "move 0 3 5 4", "move 1 3 6 4", "move 2 3 7 4", "wait 2");
        Assert.Equal("Berries 4", En(5, 4));
        O("wait 2", "wait 4");
        // Meat has been eaten once, and the Potion in a food slot is never eaten.
        Assert.Equal(new[] { "Berries 4", "Meat 4", "Potion 2" }, new[] { En(5, 4), En(6, 4), En(7, 4) });

        // Restarts the game with auto-eat off, so the Honey keeps all 5.
        Con("ComerSolo", "false");
        O("give Honey 5", "move 0 3 5 4", "wait 4");
        Assert.Equal("Honey 5", En(5, 4));
    }

    [Fact]
    public void Language_FollowsTheGameWithinThreeSeconds()
    {
        // The three-second wait lets the plugin pick up the new game language before the next
        // order.
        O("lang Spanish", "wait 3", "open");
        Assert.Contains("» Mochila ordenada", O("keys O"));
        Assert.Equal("Cabeza", Ver("pi_nombre").GetComponent<TMP_Text>().text);
        Assert.Contains("» Backpack sorted", O("lang English", "wait 3", "keys O"));
    }

    [Fact]
    public void Reload_RemovesWhatTheEarlierLoadBuiltAndBuildsItOnce()
    {
        // Opening and closing builds the side panel and the quick strip, and the references are
        // kept to prove the reload destroys them.
        O("open", "close");
        GameObject panel = Ver("pi_panel_equipo"), tira = Ver("InventarioAccesoRapido");
        var salida = new StringWriter();
        // The console is captured to read the load message and is restored in finally even if the
        // orders throw.
        TextWriter antes = System.Console.Out;
        System.Console.SetOut(salida);
        try { O("reload", "open"); }
        finally { System.Console.SetOut(antes); }

        Assert.Contains("Inventario 1.2.0 cargado", salida.ToString());
        // Unity's == treats a destroyed object as null.
        Assert.True(panel == null && tira == null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<RectTransform>(), t => t.name == "pi_panel_equipo");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<RectTransform>(), t => t.name == "InventarioAccesoRapido");
        // The rebuilt gear panel holds five slots, one per gear slot.
        Assert.Equal(5, Ver("pi_panel_equipo").transform.Cast<Transform>().Count(t => t.name.StartsWith("slot")));
    }
}
