/*
 * Picks a shard number from 1 to Count using a cryptographic random generator shared by all
 * instances.
 */
namespace Jalmevo.Shared.ConnectionScope
{
    using System;
    using System.Security.Cryptography;

    public class RandomSimpleShardSelector : ISimpleShardSelector
    {
        private static readonly RandomNumberGenerator Generator = RandomNumberGenerator.Create();

        public RandomSimpleShardSelector(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }

        public int Select()
        {
            var data = new byte[4];

            Generator.GetBytes(data);

            // Clearing the sign bit gives a value from 0 to int.MaxValue. For example, 10 % 3 + 1
            // = 2. A Count of 0 throws DivideByZeroException.
            return (BitConverter.ToInt32(data, 0) & int.MaxValue) % Count + 1;
        }
    }
}
