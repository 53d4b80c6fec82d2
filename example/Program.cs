// Plays the host: BepInEx loads Simple Depot, then the engine runs frames with N down.
using UnityEngine;

// Setting Player.m_localPlayer here is what makes this player the one that counts as local when N
// is read.
var plugin = new GameObject().AddComponent<SimpleDepot.SimpleDepot>();

var player = new GameObject().AddComponent<Player>();
Player.m_localPlayer = player;
// The player stays at the origin, so the chests sit 3 and 15 units away along the x axis.
var near = Chest(3, "Wood", 40);
var far = Chest(15, "Stone", 10);
Add(player.m_inventory, "Wood", 5, 0);
Add(player.m_inventory, "Axe", 1, 1).m_equipped = true;
Add(player.m_inventory, "Wood", 70, 1);
Add(player.m_inventory, "Stone", 20, 2);

// N remains in the key set for both Update calls below, until something removes it.
Input.m_keysDown.Add(KeyCode.N);
player.SendMessage("Update");
Print("Player", player.m_inventory);
Print("Near chest", near.m_inventory);
Print("Far chest", far.m_inventory);

// Destroy runs the plugin's OnDestroy, so the second Update shows what the host sees after
// unloading.
Component.Destroy(plugin);
Add(player.m_inventory, "Wood", 10, 3);
player.SendMessage("Update");
Print("Player after unload", player.m_inventory);

static ItemDrop.ItemData Add(Inventory inventory, string name, int stack, int y)
{
    // Only the row is set, leaving x at 0; every stack made here caps at 50.
    var item = new ItemDrop.ItemData { m_stack = stack, m_gridPos = new Vector2i { y = y } };
    item.m_shared.m_name = name;
    item.m_shared.m_maxStackSize = 50;
    inventory.AddItem(item);
    return item;
}

static Container Chest(float x, string name, int stack)
{
    var chest = new GameObject();
    chest.transform.position.x = x;
    // The Collider adds itself to Physics on Awake, which is what lets OverlapSphere find the
    // chest.
    chest.AddComponent<Collider>();
    var container = chest.AddComponent<Container>();
    Add(container.m_inventory, name, stack, 0);
    return container;
}

static void Print(string owner, Inventory inventory)
{
    System.Console.WriteLine($"{owner}: " + string.Join(", ", inventory.GetAllItems().ConvertAll(i => $"{i.m_shared.m_name} x{i.m_stack}")));
}
