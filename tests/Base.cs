/*
 * Gives every test a new game in a unique temp folder and runs text orders against it through
 * Partida.Orden. Con edits setting lines in the config file and then starts a new Partida on the
 * same folder, which replaces J. Dispose removes the folder. Parallel runs are off because tests
 * share static settings and redirect Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays a new game in a folder of its own, with the settings it names edited into the
/// config file before the start.
/// </summary>
public abstract class Base : IDisposable
{
    protected readonly string Carpeta = Path.Combine(Path.GetTempPath(), "inventario-" + Guid.NewGuid().ToString("N"));
    protected Partida J;

    protected Base() => J = new Partida(Carpeta);

    /// <summary>
    /// Takes name and value pairs, so an odd count runs past the array end, and a name with no
    /// matching "name = " line changes nothing.
    /// </summary>
    protected Partida Con(params string[] ajustes)
    {
        string cfg = Path.Combine(Carpeta, "BepInEx", "config", "tuusuario.inventario.cfg");
        string[] lineas = File.ReadAllLines(cfg);
        for (int i = 0; i < ajustes.Length; i += 2)
            lineas = lineas.Select(l => l.StartsWith(ajustes[i] + " = ") ? ajustes[i] + " = " + ajustes[i + 1] : l).ToArray();
        File.WriteAllLines(cfg, lineas);
        return J = new Partida(Carpeta);
    }

    /// <summary>
    /// Runs the orders in sequence and joins their outputs in the same order.
    /// </summary>
    protected string O(params string[] ordenes) => string.Concat(ordenes.Select(J.Orden));

    protected Inventory Inv => J.Jugador.GetInventory();

    protected string En(int x, int y)
    {
        ItemDrop.ItemData it = Inv.GetItemAt(x, y);
        // Gives "Wood 50" for stackable items but only "Cape" when the max stack is 1, and null
        // for an empty cell.
        return it == null ? null : it.m_dropPrefab.name + (it.m_shared.m_maxStackSize > 1 ? " " + it.m_stack : "");
    }

    protected static GameObject Ver(string nombre) => GameObject.Find(nombre);

    public void Dispose() => Directory.Delete(Carpeta, true);
}
