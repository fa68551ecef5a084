/*
 * Round-trips a part of many field types in three ways: through its table, through the serializer
 * for one object, and through a stream of several objects. It also stores typed values, whose text
 * and type name sit in two columns and are turned back into objects when read. FieldsEqual and
 * Differences compare two objects over the adapter's field list.
 */
using System;
using System.IO;
using System.Linq;
using Worm;
using Xunit;

namespace Tests.Worm
{
    public enum PartKind { Screw, Nut }

    [DbTable("SerPart")]
    public sealed class Part : DbObject<Part>
    {
        [DbField(60)] public string Name { get; set; }
        [DbField] public decimal Price { get; set; }
        [DbField] public DateTime Made { get; set; }
        [DbField] public Guid Code { get; set; }
        /// <summary>
        /// A length of 100 bounds the byte array column; the three test bytes fit.
        /// </summary>
        [DbField(100)] public byte[] Data { get; set; }
        [DbField] public PartKind Kind { get; set; }
        [DbField] public TimeSpan Cycle { get; set; }
    }

    [DbTable("SerProperty")]
    public sealed class PartProperty : TypedValueObject<PartProperty>
    {
        /// <summary>
        /// A private field mapped to the column Type, holding the name TypeResolver makes from the
        /// Type property.
        /// </summary>
        [DbField("Type", 200)] private string _typeName;

        /// <summary>
        /// Nullable column for the text form of Value, up to 200 characters.
        /// </summary>
        [DbField(200, FieldFlags.Nullable)] public override string ValueText { get; set; }

        public override Type Type
        {
            // The type is resolved from the stored name on each read, so that name decides how
            // Value is read back.
            get => TypeResolver.ResolveType(_typeName);
            set => _typeName = TypeResolver.ResolveName(value);
        }
    }

    [Collection("Worm")]
    public sealed class SerializerTests
    {
        [Fact]
        public void SerializerAndTypedValueRoundTrip()
        {
            WormFixture.CreateDatabase("worm_test_serial");
            Assert.True(DbObject<Part>.Adapter.CreateTable().Succeed);
            Assert.True(DbObject<PartProperty>.Adapter.CreateTable().Succeed);
            var part = new Part
            {
                Name = "Śruba M6", Price = 1.25m, Made = new DateTime(2026, 3, 4, 5, 6, 7, 890), Code = Guid.NewGuid(),
                Data = new byte[] { 1, 2, 250 }, Kind = PartKind.Nut, Cycle = TimeSpan.FromSeconds(90.5)
            };
            Assert.True(part.Save().Succeed);
            var stored = DbObject<Part>.Get(part.Id);
            var fields = DbObject<Part>.Adapter.Fields;
            // stored came from the table; FieldsEqual compares just the mapped fields in fields.
            Assert.True(DbObject.FieldsEqual(part, stored, fields));

            var copy = new Part();
            DbObjectSerializer.Deserialize(DbObjectSerializer.Serialize(part), copy);
            // The Id travels with serialization along with the mapped fields.
            Assert.Equal(part.Id, copy.Id);
            Assert.True(DbObject.FieldsEqual(part, copy, fields));
            Assert.Empty(DbObject.Differences(part, copy, fields));
            using (var stream = new MemoryStream())
            {
                DbObjectSerializer.Serialize(new[] { part, new Part { Name = "Nakrętka" } }, stream);
                // The stream is rewound before reading; otherwise deserialization would start at
                // its end.
                stream.Position = 0;
                Assert.Equal(new[] { "Śruba M6", "Nakrętka" }, DbObjectSerializer.Deserialize<Part>(stream).Select(p => p.Name));
            }

            // Type is set before Value in both objects; the decimal 12.5 is then kept as the text
            // "12.5".
            var price = new PartProperty { Type = typeof(decimal) };
            price.Value = 12.5m;
            Assert.Equal("12.5", price.ValueText);
            var reference = new PartProperty { Type = typeof(Part) };
            // part was saved first, and reading the reference back yields a Part with its Id and
            // name.
            reference.Value = part;
            Assert.True(price.Save().Succeed && reference.Save().Succeed);
            Assert.Equal(12.5m, DbObject<PartProperty>.Get(price.Id).Value);
            var referenced = (Part)DbObject<PartProperty>.Get(reference.Id).Value;
            Assert.Equal(part.Id, referenced.Id);
            Assert.Equal("Śruba M6", referenced.Name);
        }
    }
}
