/*
 * Keeps what a game mod last asked for on each of 16 controller positions (trigger effect blocks,
 * lightbar colour, player lights, mute light and trigger thresholds), along with the sender that
 * owns each part. Writers go through Apply to Set, or through Reset, ReleaseSender, ClearDevice
 * and ClearAll to Release. Each writer copies the holds array under s_lock, changes clones of the
 * affected holds and publishes the new array, so readers can take a snapshot without locking. A
 * controller position is the index of a pad slot in OrderedSlots, which lists online Sony pads
 * mapped to created, enabled slots, sorted by global slot number; ForSlotCached keeps that order
 * for 250 ms. After a change, the affected positions are turned into slots and announced to the
 * effects dispatcher and the lightbar capture.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PadForge.Common.Input
{
    /// <summary>
    /// The mod's latest setting for every controller slot, with sender ownership on top.
    /// Two senders can write the same part at once, so each pair of "what the author last
    /// asked for" and "who drives it now" travels together under one lock.
    /// </summary>
    internal static class GameModEffects
    {
        /// <summary>
        /// Number of controller positions the mod can address, indexed 0 to 15; Set and Reset read
        /// a negative index as every position and ignore anything from 16 up.
        /// </summary>
        internal const int Controllers = 16;
        private const int PartCount = 7;
        private const ushort SonyVid = 0x054C;

        /// <summary>
        /// Each value's integer is an index into Hold.Owners, and Release walks indices 0 to 6, so
        /// members must stay in this order and count.
        /// </summary>
        internal enum Part
        {
            LeftTrigger,
            RightTrigger,
            Lightbar,
            PlayerLights,
            MuteLight,
            LeftThreshold,
            RightThreshold,
        }

        // Every setting the author can drive, with the sender that owns each part.
        internal sealed class Hold
        {
            /// <summary>
            /// Trigger blocks are the 11-byte arrays Apply encodes, and Lightbar is a three-byte r,
            /// g, b array; Clone shares these arrays, and the shown writers replace them with new
            /// arrays rather than writing into them, so a published snapshot does not change under
            /// a reader.
            /// </summary>
            internal byte[] LeftTrigger;
            internal byte[] RightTrigger;
            internal byte[] Lightbar;
            internal byte? PlayerLights;
            internal byte? MuteLight;
            /// <summary>
            /// A threshold of 0 means no threshold, and IsHeld treats it as not held.
            /// </summary>
            internal byte LeftThreshold;
            internal byte RightThreshold;
            /// <summary>
            /// Owners[(int)part] is the sender driving that part, or null when the part is not
            /// held; Set keeps it null exactly when the part's value is empty.
            /// </summary>
            internal readonly GameModSender[] Owners = new GameModSender[7];

            internal bool HasTriggers => LeftTrigger != null || RightTrigger != null;
            internal bool HasLights => Lightbar != null || PlayerLights != null || MuteLight != null;
            internal bool HasThresholds => LeftThreshold != 0 || RightThreshold != 0;
            /// <summary>
            /// Set and Release store an empty hold as null in the array, so a non-null entry always
            /// holds at least one part.
            /// </summary>
            internal bool IsEmpty => !HasTriggers && !HasLights && !HasThresholds;

            /// <summary>
            /// Returns the name of the first owner, in Part order, that has a non-null name. For
            /// example, with an unnamed lightbar owner and a named player-lights owner, the
            /// player-lights owner's name is returned.
            /// </summary>
            internal string SenderName
            {
                get
                {
                    foreach (GameModSender owner in Owners)
                        if (owner?.Name is { } name)
                            return name;
                    return null;
                }
            }

            /// <summary>
            /// Shallow copy of the values with a separate Owners array, so the copy's owners can
            /// change without touching the published hold.
            /// </summary>
            internal Hold Clone()
            {
                Hold copy = new()
                {
                    LeftTrigger = LeftTrigger,
                    RightTrigger = RightTrigger,
                    Lightbar = Lightbar,
                    PlayerLights = PlayerLights,
                    MuteLight = MuteLight,
                    LeftThreshold = LeftThreshold,
                    RightThreshold = RightThreshold,
                };
                Array.Copy(Owners, copy.Owners, Owners.Length);
                return copy;
            }

            internal void Clear(Part part)
            {
                switch (part)
                {
                    case Part.LeftTrigger: LeftTrigger = null; break;
                    case Part.RightTrigger: RightTrigger = null; break;
                    case Part.Lightbar: Lightbar = null; break;
                    case Part.PlayerLights: PlayerLights = null; break;
                    case Part.MuteLight: MuteLight = null; break;
                    case Part.LeftThreshold: LeftThreshold = 0; break;
                    case Part.RightThreshold: RightThreshold = 0; break;
                }
                // Clearing always drops the owner too, keeping the rule that an unheld part has no
                // owner.
                Owners[(int)part] = null;
            }
        }

        // The state of every controller is one snapshot, replaced as a whole under the lock.
        private static readonly object s_lock = new();
        /// <summary>
        /// The published snapshot, replaced as a whole by Publish and read through Volatile.Read;
        /// writers never change a published array in place.
        /// </summary>
        private static Hold[] s_holds = new Hold[Controllers];
        /// <summary>
        /// True when any entry of s_holds is non-null, so lookups can reject quickly without
        /// touching the settings.
        /// </summary>
        private static volatile bool s_any;
        private static long s_version;
        private static int[] s_cachedOrder = Array.Empty<int>();
        /// <summary>
        /// Tick count of the last RefreshOrder; ForSlotCached refreshes once TickCount64 is at
        /// least 250 ms past it.
        /// </summary>
        private static long s_cachedOrderMs;

        internal static bool AnyHeld => s_any;

        // A macro's trigger effects on each slot, kept beside the mod's trigger blocks; a change is
        // announced as a change of the mod's effects is.
        private static readonly MacroTriggerEffectState[] s_macroTriggers = MacroTriggerStates();

        /// <summary>
        /// Runs once, during static initialisation, so the Changed subscription is made only once;
        /// there is one state per settings slot (MaxSlots), not per controller position.
        /// </summary>
        private static MacroTriggerEffectState[] MacroTriggerStates()
        {
            MacroTriggerEffectState.Changed += UserEffectsDispatcher.NotifyModEffectsChanged;
            MacroTriggerEffectState[] states = new MacroTriggerEffectState[SettingsManager.MaxSlots];
            for (int slot = 0; slot < states.Length; slot++)
                states[slot] = new MacroTriggerEffectState(slot);
            return states;
        }

        /// <summary>The trigger effects the slot's macros play; null past the slots.</summary>
        internal static MacroTriggerEffectState MacroTriggersOf(int slot)
            => (uint)slot < (uint)s_macroTriggers.Length ? s_macroTriggers[slot] : null;

        // Bumped on every change to who drives what, so a cached answer knows it is stale.
        internal static long Version => Interlocked.Read(ref s_version);

        /// <summary>
        /// The uint cast turns a negative index, such as the -1 from a failed IndexOf, into a large
        /// value, so a single comparison rejects both ends and returns null.
        /// </summary>
        internal static Hold ForController(int index)
            => (uint)index < Controllers ? Volatile.Read(ref s_holds)[index] : null;

        /// <summary>
        /// Builds the slot order afresh on every call; per-frame callers use ForSlotCached instead.
        /// </summary>
        internal static Hold ForSlot(int padIndex)
        {
            if (!s_any)
                return null;
            // The controller index is the slot's position in the order; for example, with an order
            // of [3, 0], slot 0 is controller 1 and slot 5 gets null.
            return ForController(Array.IndexOf(OrderedSlots(), padIndex));
        }

        // Sony controllers mapped to a slot.
        internal static bool IsSonyPad(ushort vendorId, ushort productId)
            => vendorId == SonyVid && productId is 0x05C4 /* v1 */ or 0x09CC /* v2 */ or 0x0BA0 /* wireless adapter */
                                                or 0x0CE6 /* DualSense */ or 0x0DF2; // DualSense Edge

        internal static bool IsDualSense(ushort vendorId, ushort productId)
            => vendorId == SonyVid && productId is 0x0CE6 or 0x0DF2;

        // Test seam: replaces the live slot order.
        internal static Func<int[]> OrderedSlotsOverrideForTest;

        /// <summary>
        /// Builds the controller order: online Sony devices, then the slots they map to, then only
        /// created and enabled slots, sorted by slot number. With no settings or no Sony pad, the
        /// result is empty.
        /// </summary>
        internal static int[] OrderedSlots()
        {
            Func<int[]> fake = OrderedSlotsOverrideForTest;
            if (fake != null)
                return fake() ?? Array.Empty<int>();
            DeviceCollection userDevices = SettingsManager.UserDevices;
            SettingsCollection userSettings = SettingsManager.UserSettings;
            if (userDevices == null || userSettings == null)
                return Array.Empty<int>();

            // Collects instance guids of online Sony devices while holding the device collection's
            // lock.
            HashSet<Guid> sony = new();
            lock (userDevices.SyncRoot)
                foreach (PadForge.Engine.Data.UserDevice device in userDevices.Items)
                    if (device != null && device.IsOnline && IsSonyPad(device.VendorId, device.ProdId))
                        sony.Add(device.InstanceGuid);
            if (sony.Count == 0)
                return Array.Empty<int>();

            // Each slot from 0 to 15 is kept once, even when two Sony devices map to it.
            List<int> active = new(2);
            lock (userSettings.SyncRoot)
                foreach (PadForge.Engine.Data.UserSetting config in userSettings.Items)
                    if (config != null && config.MapTo >= 0 && config.MapTo < Controllers
                        && sony.Contains(config.InstanceGuid) && !active.Contains(config.MapTo))
                        active.Add(config.MapTo);

            active.RemoveAll(s => !SettingsManager.SlotCreated[s] || !SettingsManager.SlotEnabled[s]);
            // Sorting by global slot number makes controller 0 the lowest-numbered Sony slot.
            active.Sort((a, b) => Number(a).CompareTo(Number(b)));
            return active.ToArray();
        }

        /// <summary>
        /// A slot without a positive global number gets 17 plus its index; slot 2, for example,
        /// sorts as 19, after numbered slots up to 16 and in index order among the unnumbered ones.
        /// </summary>
        private static int Number(int padIndex)
        {
            int global = SettingsManager.SlotOrders.GetGlobalSlotNumber(padIndex);
            return global > 0 ? global : 17 + padIndex;
        }

        // Which controller slots are fed by one device.
        private static List<int> SlotsFedBy(Guid deviceGuid)
        {
            // Any MapTo of 0 or more is listed once; the list stays empty when no setting maps
            // this device or no settings exist.
            List<int> result = new(1);
            SettingsCollection settings = SettingsManager.UserSettings;
            if (settings == null) return result;
            lock (settings.SyncRoot)
                foreach (PadForge.Engine.Data.UserSetting config in settings.Items)
                    if (config != null && config.InstanceGuid == deviceGuid
                        && config.MapTo >= 0 && !result.Contains(config.MapTo))
                        result.Add(config.MapTo);
            return result;
        }

        // The trigger thresholds the effects hold for one slot. No hold, nothing fires.
        internal static void ThresholdsForSlot(int padIndex, out byte left, out byte right)
        {
            // Both outputs start at 0, which ApplyThreshold reads as no threshold.
            left = right = 0;
            Hold hold = ForSlotCached(padIndex);
            if (hold == null) return;
            left = hold.LeftThreshold;
            right = hold.RightThreshold;
        }

        // The same slot every frame, without a settings query every frame. AnyHeld is
        // the free rejection; the order is recomputed only when it has aged out.
        internal static Hold ForSlotCached(int padIndex)
        {
            // Costs nothing while no hold exists; the cached order is not refreshed on that path.
            if (!s_any)
                return null;
            long now = Environment.TickCount64;
            int[] order = Volatile.Read(ref s_cachedOrder);
            // Once the cache is at least 250 ms old, RefreshOrder rebuilds it. Two threads may
            // both refresh at the same moment, which only repeats the same work.
            if (now - Volatile.Read(ref s_cachedOrderMs) >= OrderCacheMs)
                order = RefreshOrder();
            return ForController(Array.IndexOf(order, padIndex));
        }

        private const long OrderCacheMs = 250;

        // Recompute the cached slot order; when it changed while something is held,
        // every slot in the old or new order is notified.
        internal static int[] RefreshOrder()
        {
            // The timestamp is written before the swap, so a concurrent reader that sees the new
            // time also soon sees a fresh order.
            long now = Environment.TickCount64;
            int[] order = OrderedSlots();
            Volatile.Write(ref s_cachedOrderMs, now);
            int[] previous = Interlocked.Exchange(ref s_cachedOrder, order);
            // Positions move when the order changes, so every slot in either order is notified.
            // For example, going from [0, 2] to [2] notifies slots 0 and 2.
            if (s_any && !previous.AsSpan().SequenceEqual(order))
            {
                HashSet<int> changed = new HashSet<int>(previous);
                changed.UnionWith(order);
                foreach (int slot in changed)
                    NotifySlot(slot);
            }
            return order;
        }

        // Under a threshold the trigger reads as released; a point of zero turns nothing away.
        internal static ushort ApplyThreshold(ushort trigger, byte point)
            => point != 0 && trigger < point * 257 ? (ushort)0 : trigger;

        // The first two axes the layout marks as triggers get the left and right
        // thresholds. A layout that marks no trigger, or a zero point, changes nothing.
        internal static PadForge.Engine.RawHidState ApplyRawThresholds(
            in PadForge.Engine.RawHidState raw, in PadForge.Engine.CustomControllerLayout layout,
            byte left, byte right, ref short[] scratch)
        {
            // Nothing to do without axes, or when both points are 0.
            short[] axes = raw.Axes;
            if (axes == null || (left == 0 && right == 0))
                return raw;
            int first = -1, second = -1;
            // Stops at the second axis the layout marks as a trigger: the first gets the left
            // threshold and the second the right one. With a single trigger axis, only the left
            // threshold applies.
            for (int i = 0; i < axes.Length; i++)
                if (layout.IsTriggerSlot(i))
                {
                    if (first < 0) first = i;
                    else { second = i; break; }
                }
            if (first < 0)
                return raw;
            // The caller's scratch array is reused while its length matches, which avoids an
            // allocation per frame; the returned state refers to it, so the next call overwrites
            // that result.
            if (scratch == null || scratch.Length != axes.Length)
                scratch = new short[axes.Length];
            Array.Copy(axes, scratch, axes.Length);
            // ApplyRawThreshold adds 0x8000 to shift the signed reading into the unsigned range,
            // then compares it with point * 257. With point 128 the bound is 32896, so a raw 0
            // (32768) becomes short.MinValue (released), while a raw 200 (32968) is kept.
            if (left != 0) scratch[first] = ApplyRawThreshold(scratch[first], left);
            if (right != 0 && second >= 0) scratch[second] = ApplyRawThreshold(scratch[second], right);
            PadForge.Engine.RawHidState corrected = raw;
            corrected.Axes = scratch;
            return corrected;
        }

        // A signed raw reading is shifted so the same test serves; below the point it reads as released.
        internal static short ApplyRawThreshold(short trigger, byte point)
            => ApplyThreshold((ushort)(trigger + 0x8000), point) != 0 ? trigger : short.MinValue;

        // Test seam: sees every slot that is notified.
        internal static Action<int> NotifiedForTest;

        /// <summary>
        /// Parameters[0] is the controller position, where a negative value means all of them and
        /// 16 or more is ignored; the remaining parameters are the arguments of the instruction.
        /// </summary>
        internal static void Apply(in GameModProtocol.Instruction instruction, GameModSender sender)
        {
            int[] p = instruction.Parameters;
            // Unsupported instructions and instructions without parameters are dropped without any
            // change.
            if (instruction.Type == GameModProtocol.InstructionType.NotSupported || p.Length < 1)
                return;
            int index = p[0];
            ReadOnlySpan<int> args = p.AsSpan(1);

            switch (instruction.Type)
            {
                case GameModProtocol.InstructionType.SetTrigger:
                {
                    // The side must be 1 (left) or 2 (right); args[1] and the arguments after it
                    // are encoded into an 11-byte block, and an instruction that fails to encode
                    // is dropped.
                    if (args.Length < 2) return;
                    int side = args[0];
                    if (side != 1 && side != 2) return;
                    byte[] block = new byte[11];
                    if (!GameModProtocol.TryEncodeTrigger(args[1], args.Slice(2), block)) return;
                    // The unchanged test compares block contents, so resending an identical effect
                    // only moves ownership.
                    Set(index, side == 1 ? Part.LeftTrigger : Part.RightTrigger, sender,
                        h => Same(h.LeftTrigger, h.RightTrigger, side, block),
                        h => { if (side == 1) h.LeftTrigger = block; else h.RightTrigger = block; });
                    break;
                }
                case GameModProtocol.InstructionType.SetLightbar:
                {
                    if (!GameModProtocol.TryLightbar(args, out byte r, out byte g, out byte b)) return;
                    // A new array on each call, so a stored colour is never changed afterwards.
                    byte[] color = { r, g, b };
                    Set(index, Part.Lightbar, sender,
                        h => h.Lightbar != null && h.Lightbar.AsSpan().SequenceEqual(color),
                        h => h.Lightbar = color);
                    break;
                }
                case GameModProtocol.InstructionType.SetPlayerLights:
                case GameModProtocol.InstructionType.SetPlayerLightsNewRevision:
                {
                    // Both revisions of the player lights instruction land in the same part,
                    // so either cancels the other.
                    if (!(instruction.Type == GameModProtocol.InstructionType.SetPlayerLights
                            ? GameModProtocol.TryPlayerLights(args, out byte bits)
                            : GameModProtocol.TryPlayerLightsNewRevision(args, out bits))) return;
                    Set(index, Part.PlayerLights, sender, h => h.PlayerLights == bits, h => h.PlayerLights = bits);
                    break;
                }
                case GameModProtocol.InstructionType.SetMuteButtonLight:
                {
                    if (!GameModProtocol.TryMuteLight(args, out byte value)) return;
                    Set(index, Part.MuteLight, sender, h => h.MuteLight == value, h => h.MuteLight = value);
                    break;
                }
                case GameModProtocol.InstructionType.SetTriggerThreshold:
                {
                    if (args.Length < 2) return;
                    int side = args[0];
                    // The point is clamped to a byte: 300 becomes 255 and -5 becomes 0. A side
                    // other than 1 or 2 is ignored.
                    byte point = (byte)Math.Clamp(args[1], 0, 255);
                    // 0 is no stop.
                    if (side == 1) Set(index, Part.LeftThreshold, sender, h => h.LeftThreshold == point, h => h.LeftThreshold = point);
                    else if (side == 2) Set(index, Part.RightThreshold, sender, h => h.RightThreshold == point, h => h.RightThreshold = point);
                    break;
                }
                case GameModProtocol.InstructionType.ResetAllEffects:
                    // Clears every held part of the position, whoever owns it.
                    Reset(index);
                    break;
            }
        }

        // Whether the side's trigger already holds exactly this block.
        private static bool Same(byte[] left, byte[] right, int side, byte[] block)
        {
            // The side picks which stored block to compare; a null block never counts as the same.
            byte[] current = side == 1 ? left : right;
            return current != null && current.AsSpan().SequenceEqual(block);
        }

        // Store the new setting for its controller; an all-controllers report re-writes
        // every controller. A controller whose setting is unchanged only has its owner
        // updated, so a mod that repeats its light every frame causes no notification.
        private static void Set(int index, Part part, GameModSender sender,
            Func<Hold, bool> unchanged, Action<Hold> write)
        {
            // Values from 16 up are out of range; a negative index covers positions 0 to 15.
            if (index >= Controllers) return;
            List<int> changed = null;
            lock (s_lock)
            {
                // Works on a copy, so readers keep the old snapshot until Publish swaps the array
                // in.
                Hold[] working = (Hold[])s_holds.Clone();
                bool any = false;
                int first = index < 0 ? 0 : index;
                int last = index < 0 ? Controllers - 1 : index;
                for (int i = first; i <= last; i++)
                {
                    Hold current = working[i];
                    if (current != null && unchanged(current))
                    {
                        // Same value from a different sender: ownership moves to that sender and
                        // is published, which bumps Version, but no slot is notified.
                        if (IsHeld(current, part) && current.Owners[(int)part] != sender)
                        {
                            Hold updated = current.Clone();
                            updated.Owners[(int)part] = sender;
                            working[i] = updated;
                            any = true;
                        }
                        continue;
                    }
                    Hold next = current?.Clone() ?? new Hold();
                    write(next);
                    // A write that empties the part, such as a threshold of 0, leaves no owner.
                    next.Owners[(int)part] = IsHeld(next, part) ? sender : null;
                    // An empty write to a position with no hold creates nothing; for example, a
                    // threshold of 0 there causes no publish and no notification.
                    if (current != null || !next.IsEmpty)
                    {
                        working[i] = next.IsEmpty ? null : next;
                        any = true;
                        (changed ??= new List<int>()).Add(i);
                    }
                }
                if (any) Publish(working);
            }
            // Notification happens after the lock is released, so OrderedSlots' settings locks and
            // the handlers run without s_lock held.
            if (changed != null) Notify(changed);
        }

        /// <summary>
        /// The held test per part mirrors Clear: null arrays and bytes, or a threshold of 0, mean
        /// not held.
        /// </summary>
        private static bool IsHeld(Hold h, Part part) => part switch
        {
            Part.LeftTrigger => h.LeftTrigger != null,
            Part.RightTrigger => h.RightTrigger != null,
            Part.Lightbar => h.Lightbar != null,
            Part.PlayerLights => h.PlayerLights != null,
            Part.MuteLight => h.MuteLight != null,
            Part.LeftThreshold => h.LeftThreshold != 0,
            Part.RightThreshold => h.RightThreshold != 0,
            _ => false,
        };

        // index < 0 resets every controller.
        internal static void Reset(int index)
        {
            if (index >= Controllers) return;
            // Only parts that have an owner are cleared, and Set gives every held part an owner,
            // so every held part of the chosen positions goes.
            Release(i => index < 0 || i == index, _ => true);
        }

        // What a sender held goes when the sender leaves.
        internal static void ReleaseSender(GameModSender sender)
        {
            if (sender == null) return;
            // Clears only the parts owned by this sender, on every position; the other senders'
            // parts stay.
            Release(_ => true, owner => owner == sender);
        }

        // Reset the controllers whose slots the device fed.
        internal static void ClearDevice(Guid deviceGuid)
        {
            // Returns early when nothing is held or the guid is empty.
            if (!s_any || deviceGuid == Guid.Empty)
                return;
            List<int> slots = SlotsFedBy(deviceGuid);
            if (slots.Count == 0)
                return;
            // Each slot the device feeds becomes a controller index by its position in the current
            // order; slots not in the order have no controller and are skipped.
            int[] order = OrderedSlots();
            foreach (int slot in slots)
            {
                int index = Array.IndexOf(order, slot);
                if (index >= 0)
                    Reset(index);
            }
        }

        internal static void ClearAll()
            => Release(_ => true, _ => true);

        /// <summary>
        /// The controller predicate picks the positions and the owner predicate picks which owned
        /// parts to clear; unowned parts are never touched.
        /// </summary>
        private static void Release(Func<int, bool> controller, Func<GameModSender, bool> owner)
        {
            List<int> changed = null;
            lock (s_lock)
            {
                Hold[] working = (Hold[])s_holds.Clone();
                for (int i = 0; i < Controllers; i++)
                {
                    Hold current = working[i];
                    if (current == null || !controller(i)) continue;
                    Hold updated = null;
                    for (int part = 0; part < 7; part++)
                    {
                        GameModSender holder = current.Owners[part];
                        if (holder == null || !owner(holder)) continue;
                        // A hold is cloned only once a part on it is actually released, so
                        // untouched positions keep their published object.
                        updated ??= current.Clone();
                        updated.Clear((Part)part);
                    }
                    if (updated != null)
                    {
                        working[i] = updated.IsEmpty ? null : updated;
                        (changed ??= new List<int>()).Add(i);
                    }
                }
                // Publishes only when something changed, so a call that releases nothing leaves
                // Version as it was.
                if (changed != null) Publish(working);
            }
            if (changed != null) Notify(changed);
        }

        /// <summary>
        /// The array is written before s_any, and Version is bumped last, so a reader that sees the
        /// new version also sees the new snapshot.
        /// </summary>
        private static void Publish(Hold[] holds)
        {
            bool any = false;
            foreach (Hold h in holds)
                if (h != null) { any = true; break; }
            Volatile.Write(ref s_holds, holds);
            s_any = any;
            Interlocked.Increment(ref s_version);
        }

        private static void Notify(List<int> controllers)
        {
            // Controller indices are mapped back to slots through a fresh order; an index past the
            // order's length has no slot and is skipped.
            int[] order = OrderedSlots();
            foreach (int controller in controllers)
                if ((uint)controller < (uint)order.Length)
                    NotifySlot(order[controller]);
        }

        // One slot's notification sites, shared between the real notify path and the
        // whole-cache notification that runs when the order itself changes.
        private static void NotifySlot(int slot)
        {
            // Each notified slot reaches the test hook, the effects dispatcher and the lightbar
            // capture, in that order.
            NotifiedForTest?.Invoke(slot);
            UserEffectsDispatcher.NotifyModEffectsChanged(slot);
            PadForge.Common.Input.Peripherals.GameLightbarCapture.NotifyChanged(slot);
        }

        /// <summary>
        /// Clears the holds, the cached order with its timestamp, the macro trigger states and both
        /// test hooks, and sends no notifications.
        /// </summary>
        internal static void ResetForTest()
        {
            lock (s_lock)
            {
                Volatile.Write(ref s_holds, new Hold[Controllers]);
                s_any = false;
            }
            Volatile.Write(ref s_cachedOrder, Array.Empty<int>());
            Volatile.Write(ref s_cachedOrderMs, 0L);
            foreach (MacroTriggerEffectState state in s_macroTriggers)
                state.Clear();
            OrderedSlotsOverrideForTest = null;
            NotifiedForTest = null;
        }
    }
}
