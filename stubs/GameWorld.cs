/*
 * Stand-in for the game's world pieces (not the game): a chest with its own inventory, the piece
 * that remembers who built it, a tombstone marker, and the network view's ownership.
 */
using UnityEngine;

public class Container : MonoBehaviour
{
    public int m_width = 5;
    public int m_height = 2;
    private Inventory m_inventory;
    private bool m_inUse;
    /// <summary>
    /// What the last Save stored.
    /// </summary>
    public string m_saved = "";

    private void Awake() => m_inventory = new Inventory(m_width, m_height);

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    public void SetInUse(bool inUse) => m_inUse = inUse;

    private void Save() => m_saved = m_inventory.Save();
}

public class Piece : MonoBehaviour
{
    public long m_creator;
    public long GetCreator() => m_creator;
}

public class TombStone : MonoBehaviour { }

public class ZNetView : MonoBehaviour
{
    public long m_owner;

    public bool IsOwner() => Player.m_localPlayer != null && m_owner == Player.m_localPlayer.GetPlayerID();

    public void ClaimOwnership()
    {
        if (Player.m_localPlayer != null)
            m_owner = Player.m_localPlayer.GetPlayerID();
    }
}
