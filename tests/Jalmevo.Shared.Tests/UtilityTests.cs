/*
 * These xUnit tests check several shared helpers: shard selectors, NullUtil conversions between
 * CLR values and DBNull, string extensions that build SQL LIKE and CONTAINS parameters, mapping
 * stored numbers to BodyStorageMethod, DisposableList teardown, and SerializableDictionary XML
 * round-trips. Each test builds its own objects, so the tests share no state and can run in any
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalmevo.Shared.ConnectionScope;
using Jalmevo.Shared.Enums;
using Jalmevo.Shared.Utils;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Выбор шарда; значения SQL; служебные коллекции</summary>
    public class UtilityTests
    {
        [Fact]
        public void ShardSelectorsPickFromOneToCount()
        {
            var picks = Enumerable.Range(0, 200).Select(_ => new RandomSimpleShardSelector(3).Select()).ToList();

            Assert.All(picks, pick => Assert.InRange(pick, 1, 3));
            Assert.Equal(3, picks.Distinct().Count());
            Assert.Equal(5, new ImmutableSimpleShardSelector(5).Select());
            // A count of zero still yields shard 1, so the lowest shard number is 1 rather than 0.
            Assert.Equal(1, new ImmutableSimpleShardSelector(0).Select());
        }

        [Fact]
        public void ValuesGoToAndFromDbNull()
        {
            // The cast picks the string overload; a plain null literal would be ambiguous between
            // the reference-type overloads.
            Assert.Equal(DBNull.Value, NullUtil.ToDBNull((string)null));
            Assert.Equal("a", NullUtil.NullStringToDBNull("a"));
            Assert.Null(NullUtil.DBNullToNullString(DBNull.Value));
            Assert.Equal(string.Empty, NullUtil.DBNullToEmptyString(DBNull.Value));
            Assert.Equal("a", NullUtil.DBNullToEmptyString("a"));

            Assert.Equal(DBNull.Value, NullUtil.ToDBNull((int?)null));
            Assert.Equal(5, NullUtil.ToDBNull((int?)5));
            // When the value is null the result is DBNull, and the selector lambda is not expected
            // to run on it.
            Assert.Equal(DBNull.Value, NullUtil.ToDBNull((Version)null, v => v.Major));
            Assert.Equal(2, NullUtil.ToDBNull(new Version(2, 0), v => v.Major));
            Assert.Null(NullUtil.DBNullToValueType<int>(DBNull.Value));
            Assert.Equal(5, NullUtil.DBNullToValueType<int>(5));
            Assert.Equal(0, NullUtil.DBNullToDefaultTypeValue<int>(DBNull.Value));
            Assert.Null(NullUtil.DbNullToNullObject(DBNull.Value));

            Assert.Equal(DBNull.Value, NullUtil.ToDBNull((byte[])null));
            Assert.Null(NullUtil.DBNullToNullBytes(DBNull.Value));
            Assert.Equal(new byte[] { 1 }, NullUtil.DBNullToNullBytes(new byte[] { 1 }));

            var id = Guid.NewGuid();
            // An empty Guid counts as "no value" and becomes DBNull, just as a null Guid? does on
            // the next line.
            Assert.Equal(DBNull.Value, NullUtil.ToDBNull(Guid.Empty));
            Assert.Equal(DBNull.Value, NullUtil.GuidToDBNull((Guid?)null));
            Assert.Equal(id, NullUtil.GuidToDBNull((Guid?)id));
            Assert.Equal(Guid.Empty, NullUtil.DBNullToGuid(DBNull.Value));
            Assert.Equal(id, NullUtil.DBNullToGuid(id));
            Assert.Null(NullUtil.DBNullToNullableGuid(DBNull.Value));
        }

        [Fact]
        public void LikeAndContainsValues()
        {
            Assert.Equal("%doc%", "doc".ToSqlParameterLikeValue());
            Assert.Equal(DBNull.Value, string.Empty.ToSqlParameterLikeValue());
            // Commas, the exclamation mark and the outer spaces are removed, the last word gets a
            // trailing * for prefix matching, and the whole phrase is wrapped in double quotes.
            Assert.Equal("\"report 2024*\"", " report, 2024! ".ToSqlParameterContainsValue());
            // Null input still gives an empty quoted phrase, not DBNull.
            Assert.Equal("\"\"", ((string)null).ToSqlParameterContainsValue());
        }

        [Fact]
        public void StoredNumberBecomesBodyStorageMethod()
        {
            Assert.Equal(BodyStorageMethod.CompressedZip, ((object)2).ToBodyStorageMethod());
            // Boxed int and boxed byte values must both convert, so the extension cannot rely on a
            // single unboxing type.
            Assert.Equal(BodyStorageMethod.ExternalFolderCompressedGzip, ((object)(byte)7).ToBodyStorageMethod());
        }

        private class Item : IDisposable
        {
            public bool Disposed;
            public bool Throws;

            public void Dispose()
            {
                // The flag is set before the throw, so the throwing item still counts as disposed.
                Disposed = true;
                if (Throws)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        [Fact]
        public void DisposingTheListDisposesEveryItemEvenWhenOneThrows()
        {
            var items = new[] { new Item(), new Item { Throws = true }, new Item() };
            var list = new DisposableList<Item>();
            foreach (var item in items)
            {
                list.Add(item);
            }
            // A null entry checks that disposal skips it instead of failing.
            list.Add(null);

            // No exception reaches the test here, even though the second item throws, and the
            // third item is still disposed.
            list.Dispose();

            Assert.All(items, item => Assert.True(item.Disposed));
            Assert.Empty(list);
        }

        [Fact]
        public void DictionaryRoundTripsThroughXmlSerializer()
        {
            var dictionary = new SerializableDictionary<string, int> { { "one", 1 }, { "two", 2 } };
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var writer = new StringWriter();

            serializer.Serialize(writer, dictionary);
            var copy = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));

            // Both sides are sorted by key because dictionary enumeration order is not guaranteed.
            Assert.Equal(dictionary.OrderBy(p => p.Key), copy.OrderBy(p => p.Key));
            // An empty root element deserializes to an empty dictionary, which shows the
            // serializer's root element is named dictionary.
            Assert.Empty((SerializableDictionary<string, int>)serializer.Deserialize(new StringReader("<dictionary />")));
        }
    }
}
