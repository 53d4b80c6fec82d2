// Stand-in for the game Valheim: the types and members that Simple Depot and its host call.
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public Inventory m_inventory = new Inventory(8, 4);
    public long m_playerID;
    public string m_lastMessage;

    public Inventory GetInventory() => m_inventory;

    public long GetPlayerID() => m_playerID;

    /// <summary>
    /// Stores and prints the text, where the game shows it on screen; the message type is ignored
    /// here.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg)
    {
        m_lastMessage = msg;
        System.Console.WriteLine(msg);
    }

    private void Update()
    {
    }
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory(5, 2);
    public long m_owner;
    public bool m_saved;
    public bool m_inUse;
    public ZNetView m_nview = new ZNetView();

    public Inventory GetInventory() => m_inventory;

    public bool IsInUse() => m_inUse;

    private bool CheckAccess(long playerID) => m_owner == 0 || m_owner == playerID;

    private void Save() => m_saved = true;
}

public class ZNetView
{
    public static long m_sessionID;
    public long m_owner;

    public bool IsOwner() => m_owner == m_sessionID;

    public void ClaimOwnership() => m_owner = m_sessionID;
}

public class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Count >= m_width * m_height)
        {
            return false;
        }
        m_inventory.Add(item);
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    private void Changed(bool success, bool cheatedStateChanged)
    {
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public int m_stack;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public bool IsSameType(ItemData other) => m_shared.m_name == other.m_shared.m_name;

        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize;
        }
    }
}

public struct Vector2i
{
    public int x, y;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    public bool HasFocus() => m_hasFocus;
}

public static class Console
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class MessageHud
{
    public enum MessageType
    {
        Center = 2
    }
}
