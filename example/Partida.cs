/*
 * The start: does the loader's and the game's part around the plugin. It loads the plugin as the
 * loader does, builds the game's screen objects and item table, spawns the local player through
 * Load and OnSpawned, and then carries out typed commands, running frames after each and printing
 * the new centre messages and the inventory grid.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Inventario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the loader's object and a count of centre messages already printed, both used across
/// commands. The constructor builds everything in order. Orden changes the world for one command
/// and then runs frames. Mensajes, Rejilla and Pantallazo turn the resulting state into text, and
/// Orden returns that text.
/// </summary>
public class Partida
{
    /// <summary>
    /// Number of Engine.RunFrame calls made at the end of construction, after each command, and
    /// before a screen dump.
    /// </summary>
    public const int Fotogramas = 3;

    /// <summary>
    /// The object that holds the Plugin component; reload destroys it before Cargar makes a new
    /// one.
    /// </summary>
    private GameObject _cargador;
    /// <summary>
    /// Index of the first centre message not yet printed. If the list holds 5 messages and this is
    /// 3, Mensajes prints messages 4 and 5 and then sets it to 5.
    /// </summary>
    private int _vistos;

    /// <summary>
    /// The config file goes to BepInEx/config under carpeta.
    /// </summary>
    public Partida(string carpeta)
    {
        // A new start is a new process: nothing is left of an earlier one, patches included.
        Engine.Reset();
        // Only patches registered under the plugin's id are removed; this Harmony instance exists
        // just to make that call.
        new HarmonyLib.Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        // Must be set before Cargar, because the BaseUnityPlugin constructor builds the config
        // file path from Paths.ConfigPath when AddComponent creates the plugin.
        BepInEx.Paths.ConfigPath = Path.Combine(carpeta, "BepInEx", "config");
        // The item table comes first because Dar looks prefabs up in ObjectDB.instance.
        Tabla();
        Cargar();
        Pantalla();
        // An empty save string gives Load no lines to read.
        Aparecer("");
        // The spawned player and the loaded plugin get their first frames before Program prints
        // the first grid.
        Fotos(Fotogramas);
    }

    /// <summary>
    /// The static is read on each use, so after relog this is the newly spawned player.
    /// </summary>
    public Player Jugador => Player.m_localPlayer;

    /// <summary>
    /// The chest the inventory window shows, if any, read from the window as the plugin reads it.
    /// </summary>
    public Container Cofre => CofreAbierto.GetValue(InventoryGui.instance) as Container;

    /// <summary>
    /// A private field read through reflection; Cofre is null when it holds nothing or anything
    /// that is not a Container.
    /// </summary>
    private static readonly System.Reflection.FieldInfo CofreAbierto = HarmonyLib.AccessTools.Field(typeof(InventoryGui), "m_currentContainer");

    /// <summary>
    /// An n of zero or less runs no frames.
    /// </summary>
    public void Fotos(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.RunFrame();
    }

    /// <summary>
    /// Carries out one command line and returns what the player sees after it; a line that cannot
    /// be read gives one line that says why.
    /// </summary>
    public string Orden(string linea)
    {
        // Runs of spaces are dropped, so "  give  Wood 5 " gives the words give, Wood and 5.
        string[] w = linea.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line prints nothing and runs no frames.
        if (w.Length == 0)
            return "";
        // Text for a command that did nothing or only part of its work. It goes ahead of the
        // messages and the grid.
        string salida = "";
        Inventory inv = Jugador.GetInventory();
        try
        {
            switch (w[0])
            {
                case "keys":
                    // Each word is parsed as a KeyCode without regard to case. An unknown key name
                    // throws ArgumentException, which the catch below reports.
                    Input.Press(w.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                    break;
                case "hover":
                    Input.mousePosition = new Vector3(int.Parse(w[1]), int.Parse(w[2]), 0f);
                    break;
                case "type":
                    // The text is whatever follows the first four characters of the trimmed line,
                    // so inner spaces survive: "type  Iron  sword" enters "Iron  sword".
                    if (TextInput.IsVisible())
                        TextInput.instance.OnEnter(linea.Trim().Substring(4).Trim());
                    else
                        salida = "No text box is open\n";
                    break;
                case "open":
                    // "open chest" picks the Container nearest the player. If there is none,
                    // FirstOrDefault gives null and the window opens as for a plain "open".
                    InventoryGui.instance.Show(w.Length > 1 && w[1] == "chest"
                        ? UnityEngine.Object.FindObjectsOfType<Container>().OrderBy(c => Vector3.Distance(c.transform.position, Jugador.transform.position)).FirstOrDefault()
                        : null);
                    break;
                case "close":
                    InventoryGui.instance.Hide();
                    break;
                case "give":
                    // The count is optional and defaults to 1.
                    int n = w.Length > 2 ? int.Parse(w[2]) : 1;
                    int dados = Dar(inv, w[1], n);
                    if (dados < n)
                        salida = "Picked up " + dados + " of " + n + ": inventory full\n";
                    break;
                case "equip":
                    // OrderBy on m_equipped puts unworn items first, and OrderBy is stable, so
                    // grid order holds within each group. With two helmets where the first is
                    // worn, the second is picked.
                    ItemDrop.ItemData it = inv.GetAllItems().OrderBy(i => i.m_equipped).FirstOrDefault(i => Es(i, w[1]));
                    if (it == null || !Jugador.EquipItem(it))
                        salida = "Can't equip " + w[1] + "\n";
                    break;
                case "move":
                    // Takes the source x and y, then the target x and y.
                    ItemDrop.ItemData mover = inv.GetItemAt(int.Parse(w[1]), int.Parse(w[2]));
                    if (mover != null)
                        inv.MoveItem(mover, new Vector2i(int.Parse(w[3]), int.Parse(w[4])));
                    else
                        salida = "Nothing there\n";
                    break;
                case "put":
                    ItemDrop.ItemData poner = inv.GetItemAt(int.Parse(w[1]), int.Parse(w[2]));
                    var hueco = new Vector2i(int.Parse(w[3]), int.Parse(w[4]));
                    if (Cofre == null)
                        salida = "No chest is open\n";
                    else if (poner == null)
                        salida = "Nothing there\n";
                    else
                    {
                        // The item is moved into the chest's slot. If it is still marked worn
                        // afterwards, the player takes it off, so no item in the chest stays in an
                        // equipment slot.
                        Cofre.GetInventory().MoveItemFrom(inv, poner, hueco);
                        if (poner.m_equipped)
                            Jugador.UnequipItem(poner);
                    }
                    break;
                case "chest":
                    // "chest Wood 30 2.5 other" fills a new chest with 30 Wood and places it 2.5
                    // units along x from the player. Items that do not fit are dropped without a
                    // message.
                    int cuantos = int.Parse(w[2]);
                    float lejos = float.Parse(w[3], System.Globalization.CultureInfo.InvariantCulture);
                    var cofre = new GameObject("piece_chest", typeof(Container), typeof(Piece), typeof(ZNetView));
                    cofre.transform.position = Jugador.transform.position + new Vector3(lejos, 0f, 0f);
                    // "other" gives the chest the player's id plus one as creator and owner, so it
                    // belongs to someone else; otherwise it belongs to the player.
                    long dueno = w.Length > 4 && w[4] == "other" ? Jugador.GetPlayerID() + 1 : Jugador.GetPlayerID();
                    cofre.GetComponent<Piece>().m_creator = dueno;
                    cofre.GetComponent<ZNetView>().m_owner = dueno;
                    Dar(cofre.GetComponent<Container>().GetInventory(), w[1], cuantos);
                    break;
                case "wear":
                    // Sets the worn item's durability to a fraction of its maximum: "wear Helmet
                    // 0.25" with a maximum of 100 gives 25.
                    ItemDrop.ItemData puesto = inv.GetEquippedItems().FirstOrDefault(i => Es(i, w[1]));
                    if (puesto != null)
                        puesto.m_durability = float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture) * puesto.GetMaxDurability();
                    else
                        salida = "Not wearing " + w[1] + "\n";
                    break;
                case "wait":
                    // Seconds are turned into frames. If deltaTime is 0.02, "wait 1" runs 50
                    // frames, and the usual Fotogramas follow after the switch.
                    Fotos((int)Math.Round(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) / Time.deltaTime));
                    break;
                case "rows":
                    Jugador.SetInventorySize(int.Parse(w[1]));
                    break;
                case "lang":
                    Localization.instance.SetLanguage(w[1]);
                    break;
                case "relog":
                    // The player's state is kept as text. Unity destroys objects at the end of the
                    // frame, so one frame runs before a new player is spawned from that text.
                    string datos = Jugador.Save();
                    UnityEngine.Object.Destroy(Jugador.gameObject);
                    Engine.RunFrame();
                    Aparecer(datos);
                    break;
                case "reload":
                    // As with relog, the old plugin object is gone before a new one is added; the
                    // new plugin binds its config again from the file.
                    UnityEngine.Object.Destroy(_cargador);
                    Engine.RunFrame();
                    Cargar();
                    break;
                case "screen":
                    // The frames run here instead of after the switch, and the screen tree
                    // replaces the grid in the output.
                    Fotos(Fotogramas);
                    return Mensajes() + Pantallazo();
                default:
                    // An unknown command runs no frames.
                    return "Unknown command: " + w[0] + "\n";
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            // A missing word, such as "give" with no name, throws IndexOutOfRangeException. That
            // exception is reported without its own message.
            return "Can't read \"" + linea.Trim() + "\": " + (e is IndexOutOfRangeException ? "a value is missing" : e.Message) + "\n";
        }
        // Runs after every command that reaches here, including ones that set an error in salida.
        Fotos(Fotogramas);
        return salida + Mensajes() + Rejilla();
    }

    /// <summary>
    /// The loader's part: a new object with the plugin on it.
    /// </summary>
    private void Cargar()
    {
        _cargador = new GameObject("BepInEx_Manager");
        _cargador.AddComponent<Plugin>();
    }

    private static void Aparecer(string datos)
    {
        // m_localPlayer is set before Load and OnSpawned, so code that runs during them and
        // compares against the local player finds this one. The ammo postfix on EquipItem is one
        // example.
        var p = new GameObject("Player", typeof(Player)).GetComponent<Player>();
        Player.m_localPlayer = p;
        p.Load(datos);
        p.OnSpawned();
    }

    /// <summary>
    /// Matches on the prefab name without regard to case; an item with no prefab never matches.
    /// </summary>
    private static bool Es(ItemDrop.ItemData it, string nombre) =>
        it.m_dropPrefab != null && it.m_dropPrefab.name.Equals(nombre, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Adds n of the item in full stacks; returns how many went in.
    /// </summary>
    private static int Dar(Inventory inv, string nombre, int n)
    {
        // Unknown names give 0 without touching the inventory.
        GameObject prefab = ObjectDB.instance.m_items.FirstOrDefault(g => g.name.Equals(nombre, StringComparison.OrdinalIgnoreCase));
        if (prefab == null)
            return 0;
        // The prefab's item data serves as a template, and each stack added is a Clone of it.
        ItemDrop.ItemData molde = prefab.GetComponent<ItemDrop>().m_itemData;
        int dados = 0;
        while (dados < n)
        {
            ItemDrop.ItemData it = molde.Clone();
            // Full stacks first, then the rest: 120 Wood with a maximum of 50 goes in as 50, 50
            // and 20.
            it.m_stack = Math.Min(molde.m_shared.m_maxStackSize, n - dados);
            // The size is read before AddItem, so the count does not depend on what AddItem does
            // with the item.
            int s = it.m_stack;
            // The first refused stack ends the loop, so the result counts only stacks that were
            // accepted.
            if (!inv.AddItem(it))
                break;
            dados += s;
        }
        return dados;
    }

    // nombre, tipo, pila, peso, comida, aguante
    private static readonly (string, ItemDrop.ItemData.ItemType, int, float, float, float)[] Objetos =
    {
        ("Wood", ItemDrop.ItemData.ItemType.Material, 50, 2f, 0f, 0f),
        ("Stone", ItemDrop.ItemData.ItemType.Material, 50, 2f, 0f, 0f),
        ("Resin", ItemDrop.ItemData.ItemType.Material, 50, 0.3f, 0f, 0f),
        ("Arrow", ItemDrop.ItemData.ItemType.Ammo, 100, 0.1f, 0f, 0f),
        ("Berries", ItemDrop.ItemData.ItemType.Consumable, 50, 0.1f, 10f, 20f),
        ("Meat", ItemDrop.ItemData.ItemType.Consumable, 20, 0.5f, 30f, 10f),
        ("Honey", ItemDrop.ItemData.ItemType.Consumable, 50, 0.2f, 8f, 35f),
        ("Potion", ItemDrop.ItemData.ItemType.Consumable, 10, 0.5f, 0f, 0f),
        ("Helmet", ItemDrop.ItemData.ItemType.Helmet, 1, 1f, 0f, 0f),
        ("BronzeHelmet", ItemDrop.ItemData.ItemType.Helmet, 1, 2f, 0f, 0f),
        ("ChestPiece", ItemDrop.ItemData.ItemType.Chest, 1, 5f, 0f, 0f),
        ("BronzeChest", ItemDrop.ItemData.ItemType.Chest, 1, 8f, 0f, 0f),
        ("Leggings", ItemDrop.ItemData.ItemType.Legs, 1, 5f, 0f, 0f),
        ("Cape", ItemDrop.ItemData.ItemType.Shoulder, 1, 4f, 0f, 0f),
        ("Belt", ItemDrop.ItemData.ItemType.Utility, 1, 1f, 0f, 0f),
        ("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 2f, 0f, 0f),
        ("Bow", ItemDrop.ItemData.ItemType.Bow, 1, 1f, 0f, 0f),
        ("Shield", ItemDrop.ItemData.ItemType.Shield, 1, 4f, 0f, 0f),
        ("Hammer", ItemDrop.ItemData.ItemType.Tool, 1, 2f, 0f, 0f),
        ("Trophy", ItemDrop.ItemData.ItemType.Trophy, 20, 2f, 0f, 0f),
    };

    /// <summary>
    /// The item table and the item names of the localization.
    /// </summary>
    private static void Tabla()
    {
        // Each call replaces both singletons with empty ones before filling them.
        ObjectDB.instance = new ObjectDB();
        Localization.instance = new Localization();
        foreach (var (nombre, tipo, pila, peso, comida, aguante) in Objetos)
        {
            var go = new GameObject(nombre, typeof(ItemDrop));
            // The templates stay inactive so they take no part in frames.
            go.SetActive(false);
            ItemDrop.ItemData d = go.GetComponent<ItemDrop>().m_itemData;
            d.m_dropPrefab = go;
            d.m_shared.m_name = "$item_" + nombre.ToLowerInvariant();
            d.m_shared.m_itemType = tipo;
            d.m_shared.m_maxStackSize = pila;
            d.m_shared.m_weight = peso;
            d.m_shared.m_food = comida;
            d.m_shared.m_foodStamina = aguante;
            // Only items that do not stack use durability, which matches the gear rows of the
            // table.
            d.m_shared.m_useDurability = pila == 1;
            // The sprite carries the item name, so the screen dump shows it, as in "[Wood]".
            d.m_shared.m_icons = new[] { new Sprite { name = nombre } };
            ObjectDB.instance.m_items.Add(go);
            Localization.instance.AddWord("item_" + nombre.ToLowerInvariant(), nombre);
        }
    }

    /// <summary>
    /// Makes a UI child with a RectTransform and the given extra components. SetParent keeps local
    /// values, so pos and tam are relative to padre.
    /// </summary>
    private static GameObject Hijo(string nombre, Transform padre, Vector2 pos, Vector2 tam, params Type[] tipos)
    {
        var go = new GameObject(nombre, new[] { typeof(RectTransform) }.Concat(tipos).ToArray());
        go.transform.SetParent(padre, false);
        var rt = (RectTransform)go.transform;
        rt.anchoredPosition = pos;
        rt.sizeDelta = tam;
        return go;
    }

    /// <summary>
    /// The game's screen: the inventory window, the HUD with its hotbar, the centre messages and
    /// the text box.
    /// </summary>
    private static void Pantalla()
    {
        // Builds the inventory window with a player panel above and a chest panel below, then the
        // HUD and hotbar, then the message and text objects.
        var gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui));
        RectTransform panel = (RectTransform)Hijo("Player", gui.transform, new Vector2(-300f, 200f), new Vector2(600f, 320f)).transform;
        Hijo("Bkg", panel, Vector2.zero, new Vector2(600f, 320f), typeof(Image), typeof(CanvasRenderer));
        RectTransform cofre = (RectTransform)Hijo("Container", gui.transform, new Vector2(-300f, -200f), new Vector2(600f, 200f)).transform;

        var elemento = new GameObject("InventoryElement", typeof(RectTransform), typeof(InventoryElement));
        ((RectTransform)elemento.transform).sizeDelta = new Vector2(64f, 64f);
        InventoryElement el = elemento.GetComponent<InventoryElement>();
        el.m_icon = Hijo("icon", elemento.transform, Vector2.zero, new Vector2(64f, 64f), typeof(Image)).GetComponent<Image>();
        el.m_amount = Hijo("amount", elemento.transform, new Vector2(0f, -25f), new Vector2(64f, 14f), typeof(TMP_Text)).GetComponent<TMP_Text>();

        // The player grid and the chest grid are built the same way and share one element prefab.
        InventoryGrid[] grids = new[] { panel, cofre }.Select(padre =>
        {
            InventoryGrid g = Hijo("Grid", padre, new Vector2(10f, -10f), Vector2.zero, typeof(InventoryGrid)).GetComponent<InventoryGrid>();
            g.m_elementPrefab = elemento;
            g.m_gridRoot = (RectTransform)Hijo("Root", g.transform, Vector2.zero, Vector2.zero).transform;
            return g;
        }).ToArray();
        // Setup receives the player panel, then the player grid, then the chest grid.
        gui.GetComponent<InventoryGui>().Setup(panel, grids[0], grids[1]);

        var hud = new GameObject("hud", typeof(RectTransform), typeof(Hud));
        HotkeyBar barra = Hijo("HotKeyBar", hud.transform, new Vector2(0f, -60f), new Vector2(560f, 70f), typeof(HotkeyBar)).GetComponent<HotkeyBar>();
        barra.m_elementPrefab = new GameObject("HotkeyElement", typeof(RectTransform));
        ((RectTransform)barra.m_elementPrefab.transform).sizeDelta = new Vector2(64f, 64f);
        // Each part of a hotkey element is an Image, except amount and binding, which are
        // TMP_Text.
        foreach (string parte in new[] { "icon", "amount", "binding", "durability", "queued", "selected", "equiped" })
            Hijo(parte, barra.m_elementPrefab.transform, Vector2.zero, new Vector2(64f, 64f),
                parte == "amount" || parte == "binding" ? typeof(TMP_Text) : typeof(Image));

        new GameObject("MessageHud", typeof(MessageHud));
        new GameObject("TextInput", typeof(TextInput));
    }

    /// <summary>
    /// Returns the centre messages that arrived since the last call, each on its own line after "»
    /// ".
    /// </summary>
    public string Mensajes()
    {
        var sb = new StringBuilder();
        foreach (string m in MessageHud.instance.m_centerMessages.Skip(_vistos))
            sb.Append("» ").Append(m).Append('\n');
        _vistos = MessageHud.instance.m_centerMessages.Count;
        return sb.ToString();
    }

    /// <summary>
    /// The inventory row by row, then the open chest's rows after a C; E marks the equipment row,
    /// A the ammo row, * a worn item.
    /// </summary>
    public string Rejilla()
    {
        Inventory inv = Jugador.GetInventory();
        int h = inv.GetHeight();
        // Rows are labelled by number. The second-to-last row gets E and the last gets A: with 6
        // rows, rows 4 and 5 print as " 4E|" and " 5A|".
        string filas = Filas(inv, y => y.ToString().PadLeft(2) + (y == h - 2 ? 'E' : y == h - 1 ? 'A' : ' '));
        // Chest rows follow only while a chest is open, labelled "C 0", "C 1" and so on.
        return Cofre == null ? filas : filas + Filas(Cofre.GetInventory(), y => "C" + y.ToString().PadLeft(2));
    }

    private static string Filas(Inventory inv, Func<int, string> marca)
    {
        var sb = new StringBuilder();
        for (int y = 0; y < inv.GetHeight(); y++)
        {
            sb.Append(marca(y)).Append('|');
            for (int x = 0; x < inv.GetWidth(); x++)
            {
                ItemDrop.ItemData it = inv.GetItemAt(x, y);
                // A cell shows the prefab name, then the count for stackable items, then * if
                // worn, as in "Wood 30" or "Helmet*". Cells are padded to 13 characters, and
                // longer text widens its column.
                string c = it == null ? "." : it.m_dropPrefab.name + (it.m_shared.m_maxStackSize > 1 ? " " + it.m_stack : "") + (it.m_equipped ? "*" : "");
                sb.Append(c.PadRight(13)).Append('|');
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>
    /// The GUI, while it shows, and the HUD: every active object with its position, size and text.
    /// </summary>
    public string Pantallazo()
    {
        var sb = new StringBuilder();
        // The window's tree is printed only while it shows; the HUD tree is always printed.
        if (InventoryGui.IsVisible())
            Arbol(InventoryGui.instance.transform, 0, sb);
        Arbol(Hud.instance.transform, 0, sb);
        return sb.ToString();
    }

    private static void Arbol(Transform t, int nivel, StringBuilder sb)
    {
        // activeSelf is checked, so an inactive object hides its whole subtree, even children that
        // are active themselves.
        if (!t.gameObject.activeSelf)
            return;
        sb.Append(new string(' ', 2 * nivel)).Append(t.name);
        if (t is RectTransform rt)
            sb.Append(' ').Append(rt.anchoredPosition).Append(' ').Append(rt.sizeDelta);
        // Scale is printed only when the x scale is not 1.
        if (t.localScale.x != 1f)
            sb.Append(" scale ").Append(t.localScale.x.ToString(System.Globalization.CultureInfo.InvariantCulture));
        TMP_Text texto = t.GetComponent<TMP_Text>();
        if (texto != null && texto.enabled)
            sb.Append(" \"").Append(texto.text).Append('"');
        Image img = t.GetComponent<Image>();
        if (img != null && img.sprite != null)
            sb.Append(" [").Append(img.sprite.name).Append(']');
        sb.Append('\n');
        foreach (Transform hijo in t)
            Arbol(hijo, nivel + 1, sb);
    }
}
