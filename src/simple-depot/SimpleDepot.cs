/*
 * Adds a hotkey that moves items from the local player's inventory into nearby accessible
 * containers that already hold an item of the same type. A Harmony postfix on Player.Update
 * watches for the key and calls QuickStackNearby. That method gathers containers in a sphere
 * around the player, nearest first. For each eligible item it tops up matching stacks and then
 * adds new stacks, working through the containers in that order. Private game methods for the
 * access check, saving and change notification are bound once as static delegates. Only after
 * every item has been handled is each touched container claimed, notified and saved, and then the
 * player's inventory is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SimpleDepot
{
    /// <summary>
    /// Plugin entry point: PatchAll in Awake applies every Harmony patch class in this assembly,
    /// including the nested Player_Update_Patch, and OnDestroy removes the patches made under this
    /// Harmony id.
    /// </summary>
    [BepInPlugin("nb.zendalor.SimpleDepot", "Simple Depot", "0.1.1")]
    public class SimpleDepot : BaseUnityPlugin
    {
        private readonly Harmony harmony = new Harmony("nb.zendalor.SimpleDepot");

        private void Awake()
        {
            harmony.PatchAll();
            Logger.LogInfo("Simple Depot loaded.");
        }

        private void OnDestroy()
        {
            harmony?.UnpatchSelf();
        }
    }

    public static class Depot
    {
        /// <summary>
        /// Both settings are public, static and mutable; Range is the radius, in world units, of
        /// the sphere searched around the player.
        /// </summary>
        public static KeyCode Hotkey = KeyCode.N;
        public static float Range = 10f;

        private delegate bool ContainerCheckAccessDelegate(Container instance, long playerID);
        private delegate void ContainerSaveDelegate(Container instance);
        private delegate void InventoryChangedDelegate(Inventory instance, bool success, bool cheatedStateChanged);

        /// <summary>
        /// Each delegate calls a non-public method directly, with the target instance passed as the
        /// first argument.
        /// </summary>
        private static readonly ContainerCheckAccessDelegate ContainerCheckAccess =
            AccessTools.MethodDelegate<ContainerCheckAccessDelegate>(
                AccessTools.Method(
                    typeof(Container),
                    "CheckAccess",
                    new Type[] { typeof(long) })
            );

        private static readonly ContainerSaveDelegate ContainerSave =
            AccessTools.MethodDelegate<ContainerSaveDelegate>(
                AccessTools.Method(
                    typeof(Container),
                    "Save",
                    new Type[] { })
            );

        private static readonly InventoryChangedDelegate InventoryChanged =
            AccessTools.MethodDelegate<InventoryChangedDelegate>(
                AccessTools.Method(typeof(Inventory), "Changed", new Type[] { typeof(bool), typeof(bool) })
            );

        [HarmonyPatch(typeof(Player), "Update")]
        public static class Player_Update_Patch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                // Update runs for every Player object, so the key press is handled only for the
                // local player.
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }
                if (!Input.GetKeyDown(Hotkey))
                {
                    return;
                }
                // Skipped while chat or the console has focus, so typing the key there does not
                // trigger a quick stack.
                if (Chat.instance != null && Chat.instance.HasFocus())
                {
                    return;
                }
                if (Console.IsVisible())
                {
                    return;
                }
                
                QuickStackNearby(__instance);
            }
        }

        private static void QuickStackNearby(Player player)
        {
            if (player == null) return;

            var inventory = player.GetInventory();
            if (inventory == null) return;

            var nearbyContainers = GetNearbyContainers(player);
            if (nearbyContainers.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "No nearby chests");
                return;
            }

            // Snapshot taken with ToList because MoveItemToContainer can remove items from this
            // inventory during the loop.
            var playerInventoryItems = inventory.GetAllItems().ToList();
            int movedItemsTotal = 0;
            var modifiedContainers = new HashSet<Container>();

            foreach (var playerItem in playerInventoryItems)
            {
                if (playerItem == null) continue;
                // Empty stacks, equipped items and anything in grid row 0 are left with the
                // player.
                if (playerItem.m_stack <= 0) continue;
                if (playerItem.m_equipped) continue;
                if (playerItem.m_gridPos.y == 0) continue;

                // Only containers that already hold an item of this type are used, and they keep
                // the nearest-first order from GetNearbyContainers.
                var containersWithMatchingItem = nearbyContainers
                    .Where(container => ContainerContainsItem(container, playerItem))
                    .ToList();

                if (containersWithMatchingItem.Count == 0) continue;

                foreach (var container in containersWithMatchingItem)
                {
                    // MoveItemToContainer sets the stack to 0 once it is fully moved, which ends
                    // the search for more room.
                    if (playerItem.m_stack <= 0) break;

                    int moved = MoveItemToContainer(inventory, playerItem, container);
                    if (moved > 0)
                    {
                        movedItemsTotal += moved;
                        modifiedContainers.Add(container);
                    }
                }
            }

            // Each container touched at least once is claimed, notified and saved only once, not
            // once per moved item.
            foreach (var container in modifiedContainers)
            {
                if (container == null) continue;

                container.m_nview.ClaimOwnership();
                var containerInventory = container.GetInventory();
                if (containerInventory != null)
                {
                    InventoryChanged(containerInventory, true, false);
                }

                ContainerSave(container);
            }

            // The player's inventory is notified even when nothing moved.
            InventoryChanged(inventory, true, false);

            if (movedItemsTotal > 0)
            {
                // The total counts units rather than stacks, so moving 30 of one item and 5 of
                // another shows 35.
                player.Message(MessageHud.MessageType.Center, $"Quick stacked {movedItemsTotal} items");
            }
            else
            {
                player.Message(MessageHud.MessageType.Center, "Nothing to quick stack");
            }
        }

        private static List<Container> GetNearbyContainers(Player player)
        {
            var list = new List<Container>();
            // Several colliders can belong to one container, so containerSet removes duplicates by
            // the Container found on or above each collider.
            Collider[] hits = Physics.OverlapSphere(player.transform.position, Range);
            var containerSet = new HashSet<Container>();

            foreach (var hit in hits)
            {
                if (hit == null) continue;

                var container = hit.GetComponentInParent<Container>();
                if (container == null) continue;
                // Duplicates are rejected before the other checks, so a container that fails a
                // later check is not examined again.
                if (!containerSet.Add(container)) continue;
                if (container.GetInventory() == null) continue;
                if (!ContainerCheckAccess(container, player.GetPlayerID())) continue;
                // A container that is in use is skipped unless this client owns its network view.
                if (container.IsInUse() && !container.m_nview.IsOwner()) continue;

                list.Add(container);
            }

            // Sorting by squared distance gives the same nearest-first order without taking square
            // roots.
            return list
                .OrderBy(container =>
                    (container.transform.position - player.transform.position).sqrMagnitude)
                .ToList();
        }

        private static bool ContainerContainsItem(Container container, ItemDrop.ItemData playerItem)
        {
            if (container == null || playerItem == null) return false;

            var containerInventory = container.GetInventory();
            if (containerInventory == null) return false;

            foreach (var item in containerInventory.GetAllItems())
            {
                if (item == null) continue;

                if (item.IsSameType(playerItem)) return true;
            }

            return false;
        }

        private static int MoveItemToContainer(
            Inventory playerInventory,
            ItemDrop.ItemData playerItem,
            Container container)
        {
            if (playerInventory == null || playerItem == null || container == null)
                return 0;

            var containerInventory = container.GetInventory();
            if (containerInventory == null) return 0;

            int initialStack = playerItem.m_stack;
            if (initialStack <= 0) return 0;

            int remainingToMove = initialStack;

            // Copied because AddItem below changes the container's item list.
            var items = containerInventory.GetAllItems().ToList();

            foreach (var item in items)
            {
                if (remainingToMove <= 0) break;
                if (item == null) continue;

                if (!item.IsSameType(playerItem))
                    continue;

                // Example: with a max stack of 50 and a container stack of 42, space is 8; a
                // player stack of 20 adds 8 here and leaves 12 to move.
                int spaceAvail = item.m_shared.m_maxStackSize - item.m_stack;
                if (spaceAvail <= 0) continue;

                int amountToAdd = Mathf.Min(remainingToMove, spaceAvail);
                item.m_stack += amountToAdd;
                remainingToMove -= amountToAdd;
            }

            // Leftovers go in as new stacks, each no larger than the max stack size; in the
            // example, one clone of 12 is added. The loop stops at the first failed AddItem, and
            // the rest stays with the player.
            while (remainingToMove > 0)
            {
                int stackChunk = Mathf.Min(remainingToMove, playerItem.m_shared.m_maxStackSize);

                var cloned = playerItem.Clone();
                cloned.m_stack = stackChunk;
                cloned.m_equipped = false;

                if (!containerInventory.AddItem(cloned)) break;

                remainingToMove -= stackChunk;
            }

            // After a full move the item is removed from the player's inventory; after a partial
            // move only its stack is reduced to what is left.
            int moved = initialStack - remainingToMove;
            if (moved <= 0) return 0;

            if (remainingToMove <= 0)
            {
                playerItem.m_stack = 0;
                playerInventory.RemoveItem(playerItem);
            }
            else
            {
                playerItem.m_stack = remainingToMove;
            }

            return moved;
        }
    }
}
