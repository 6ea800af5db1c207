// Stand-in for Soomla's rewards (Reward, VirtualItemReward, Schedule): what a social action gives once done.
namespace Soomla
{
	public abstract class Reward
	{
		public readonly string ID;
		public readonly string Name;
		public Schedule Schedule { get; set; }

		protected Reward(string id, string name)
		{
			ID = id;
			Name = name;
		}

		// Gives the reward; the callers' schedule, any time without limit, always allows it.
		internal abstract void Give();
	}

	public class VirtualItemReward : Reward
	{
		public readonly string AssociatedItemId;
		public readonly int Amount;

		public VirtualItemReward(string rewardId, string name, string associatedItemId, int amount) : base(rewardId, name)
		{
			AssociatedItemId = associatedItemId;
			Amount = amount;
		}

		internal override void Give()
		{
			Store.StoreInventory.GiveItem(AssociatedItemId, Amount);
		}
	}

	// When a reward may be given; the callers only ask for "any time, no limit".
	public class Schedule
	{
		public static Schedule AnyTimeUnLimited()
		{
			return new Schedule();
		}
	}
}
