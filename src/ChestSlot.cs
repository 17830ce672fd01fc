/// <summary>
/// One chest slot of the master card. A ForSale slot holds nothing until it is bought; a bought
/// slot is Occupied while it holds a chest and Empty otherwise.
/// </summary>
public class ChestSlot
{
	public ChestSlotStatus status { get; private set; }
	public ChestInfo chest { get; private set; }

	public ChestSlot(ChestSlotStatus status)
	{
		this.status = status;
	}

	/// <summary>
	/// Puts the chest in the slot, or empties it with null. A slot for sale is left as it is.
	/// </summary>
	public void PlaceChest(ChestInfo chest = null)
	{
		if (status == ChestSlotStatus.ForSale)
			return;

		this.chest = chest;
		status = chest != null ? ChestSlotStatus.Occupied : ChestSlotStatus.Empty;
	}

	public void BuySlot()
	{
		if (status == ChestSlotStatus.ForSale)
			status = ChestSlotStatus.Empty;
	}
}
