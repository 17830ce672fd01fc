/// <summary>
/// A chest's decryption state, worked out by ChestInfo.GetStatus. Ready is the same state as
/// Encrypted under the name the portal uses: the chest waits in its slot, ready to start
/// decrypting, so the portal timer skips it and follows a decrypting or decrypted chest.
/// </summary>
public enum ChestStatus { Encrypted, Decrypting, Decrypted, Ready = Encrypted }

/// <summary>
/// Empty and Occupied slots are bought; a ForSale slot must be bought (BuySlot) before it takes
/// a chest.
/// </summary>
public enum ChestSlotStatus { Empty, ForSale, Occupied }
