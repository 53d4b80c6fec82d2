/*
 * Drives the plugin through the engine and game classes with xUnit: each test places chests as
 * GameObjects with a Collider along the x axis, fills the local player's inventory, calls the
 * player's Update once through SendMessage and checks stack sizes and the player's last message.
 * The constructor resets the static state those classes share (colliders, keys down, chat,
 * console) because xUnit builds a new instance per test, and Dispose destroys the plugin
 * afterwards. Every item made here caps at 50.
 */
using System;
using UnityEngine;
using Xunit;

public class DepotTests : IDisposable
{
    private readonly SimpleDepot.SimpleDepot m_plugin;
    private readonly Player m_player;

    public DepotTests()
    {
        Physics.m_colliders.Clear();
        Input.m_keysDown.Clear();
        Input.m_keysDown.Add(KeyCode.N);
        Chat.instance = null;
        Console.m_visible = false;
        m_plugin = new GameObject().AddComponent<SimpleDepot.SimpleDepot>();
        m_player = new GameObject().AddComponent<Player>();
        m_player.m_playerID = 7;
        // The player stays at the origin, so a chest's x is its distance from the player.
        Player.m_localPlayer = m_player;
    }

    public void Dispose() => Component.Destroy(m_plugin);

    private static ItemDrop.ItemData Add(Inventory inventory, string name, int stack, int y = 1)
    {
        var item = new ItemDrop.ItemData { m_stack = stack, m_gridPos = new Vector2i { y = y } };
        item.m_shared.m_name = name;
        item.m_shared.m_maxStackSize = 50;
        inventory.AddItem(item);
        return item;
    }

    private static Container Chest(float x, string name, int stack, int slots = 10)
    {
        var chest = new GameObject();
        chest.transform.position.x = x;
        chest.AddComponent<Collider>();
        var container = chest.AddComponent<Container>();
        // A single row means slots is exactly how many stacks the chest can hold; with 1, the
        // existing stack fills it.
        container.m_inventory = new Inventory(slots, 1);
        Add(container.m_inventory, name, stack);
        return container;
    }

    /// <summary>
    /// Lists stack sizes only, in insertion order, for example 50,20 for a topped-up stack plus one
    /// new stack.
    /// </summary>
    private static string Contents(Inventory inventory) =>
        string.Join(",", inventory.GetAllItems().ConvertAll(i => i.m_stack));

    [Fact]
    public void LoadAndQuickStack_TopsUpTheChestAndLeavesHotbarAndEquipped()
    {
        var chest = Chest(2, "Wood", 40);
        // Owner 9 differs from the session ID, which is never set and so stays 0, so the later
        // IsOwner check shows the chest was claimed.
        chest.m_nview.m_owner = 9;
        var hotbar = Add(m_player.m_inventory, "Wood", 5, 0);
        var equipped = Add(m_player.m_inventory, "Wood", 6);
        equipped.m_equipped = true;
        Add(m_player.m_inventory, "Wood", 30);

        m_player.SendMessage("Update");

        // Row 0's 5 and the equipped 6 stay; of the other 30, 10 fill the 40 stack to 50 and 20
        // form a new stack.
        Assert.Equal("50,20", Contents(chest.m_inventory));
        Assert.Equal(new[] { hotbar, equipped }, m_player.m_inventory.GetAllItems());
        Assert.True(chest.m_saved && chest.m_nview.IsOwner());
        Assert.Equal("Quick stacked 30 items", m_player.m_lastMessage);
    }

    [Theory]
    [InlineData("key up")]
    [InlineData("other player")]
    [InlineData("chat")]
    [InlineData("console")]
    public void Trigger_NothingMovesUnlessLocalPlayerPressesNFreely(string blocker)
    {
        var chest = Chest(2, "Wood", 10);
        Add(m_player.m_inventory, "Wood", 5);
        switch (blocker)
        {
            case "key up": Input.m_keysDown.Clear(); break;
            // The player with ID 7 is no longer the local one, so its own Update must change
            // nothing.
            case "other player": Player.m_localPlayer = new GameObject().AddComponent<Player>(); break;
            case "chat": Chat.instance = new GameObject().AddComponent<Chat>(); Chat.instance.m_hasFocus = true; break;
            case "console": Console.m_visible = true; break;
        }

        m_player.SendMessage("Update");

        Assert.Equal("10", Contents(chest.m_inventory));
        Assert.Null(m_player.m_lastMessage);
    }

    [Fact]
    public void Chests_OutOfRangeLockedOpenElsewhereOrWithoutTheKindGetNothing()
    {
        // far at 12 is meant to lie out of range, and locked belongs to player 8 while the player
        // is 7.
        var far = Chest(12, "Wood", 10);
        var locked = Chest(2, "Wood", 10);
        locked.m_owner = 8;
        var open = Chest(4, "Wood", 10);
        open.m_inUse = true;
        open.m_nview.m_owner = 9;
        var other = Chest(3, "Stone", 10);
        Add(m_player.m_inventory, "Wood", 5);

        m_player.SendMessage("Update");

        // Each chest still holds 10; because the Stone chest is near, the message reports no
        // matching kind rather than no chests.
        Assert.Equal("10|10|10|10", string.Join("|", Contents(far.m_inventory), Contents(locked.m_inventory), Contents(open.m_inventory), Contents(other.m_inventory)));
        Assert.Equal("Nothing to quick stack", m_player.m_lastMessage);

        // With Stone's collider gone, OverlapSphere finds only the barred Wood chests, which are
        // expected to count as no nearby chests.
        Physics.m_colliders.Remove(other.gameObject.GetComponent<Collider>());
        m_player.SendMessage("Update");

        Assert.Equal("No nearby chests", m_player.m_lastMessage);
    }

    [Fact]
    public void NearestChestFirst_TheNextTakesWhatDoesNotFit()
    {
        var farther = Chest(8, "Wood", 10);
        // This one slot caps the nearest chest at one stack: it takes 10 of the player's 35 to
        // reach 50, and the farther chest takes the other 25, giving 10+25=35.
        var nearest = Chest(2, "Wood", 40, 1);
        Add(m_player.m_inventory, "Wood", 5);
        Add(m_player.m_inventory, "Wood", 30);

        m_player.SendMessage("Update");

        Assert.Equal("50|35", Contents(nearest.m_inventory) + "|" + Contents(farther.m_inventory));
    }

    [Fact]
    public void FullChest_KeepsTheRestInThePlayersStack()
    {
        var chest = Chest(2, "Wood", 40, 1);
        var wood = Add(m_player.m_inventory, "Wood", 30);

        m_player.SendMessage("Update");

        Assert.Equal("50", Contents(chest.m_inventory));
        // The one-slot chest takes 10 to reach 50, so the player's stack falls from 30 to 20 and
        // the same object stays in the inventory.
        Assert.Equal(20, wood.m_stack);
        Assert.Contains(wood, m_player.m_inventory.GetAllItems());
    }

    [Fact]
    public void Unload_StopsQuickStacking()
    {
        var chest = Chest(2, "Wood", 10);
        Add(m_player.m_inventory, "Wood", 5);

        // OnDestroy runs at once here, so the Update right after must already see the plugin
        // unloaded.
        Component.Destroy(m_plugin);
        m_player.SendMessage("Update");

        Assert.Equal("10", Contents(chest.m_inventory));
    }
}
