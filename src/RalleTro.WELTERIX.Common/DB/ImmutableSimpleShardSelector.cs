/*
 * Always selects the shard given at construction, treating any number below 1 as 1, so 0 or -5
 * select shard 1 and 3 selects 3.
 */
namespace Jalmevo.Shared.ConnectionScope
{
    public class ImmutableSimpleShardSelector : ISimpleShardSelector
    {
        public ImmutableSimpleShardSelector(int shardNumber)
        {
            ShardNumber = shardNumber;
        }

        public int Select()
        {
            return ShardNumber < 1 ? 1 : ShardNumber;
        }

        public int ShardNumber { get; private set; }
    }
}
