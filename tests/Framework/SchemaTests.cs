/*
 * Tests of the schema model. SchemaAttribute.GetSchema reads the Schema-marked properties of a
 * device class. EntityModel takes its custom properties from the assembly-level
 * AttendeeCustomProperty attributes, which give each name a data type, bounds, a mandatory flag or
 * an enum of choices. Values set on an entity are checked by Validate, which adds a message for
 * each problem. EntityModelJsonConverter reads entities from JSON and writes null ones.
 */
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;
using Tests.Framework;
using Xunit;

[assembly: AttendeeCustomProperty("Age", DataType.Integer, Min = "18", Max = "99")]
[assembly: AttendeeCustomProperty("Nickname", DataType.String, Max = "5")]
[assembly: AttendeeCustomProperty("Shift", typeof(SchemaTests.ShiftKind), null, 0, null)]
[assembly: AttendeeCustomProperty("Team", typeof(SchemaTests.TeamKind), null, 0, null)]
[assembly: AttendeeCustomProperty("Joined", DataType.Date, Min = "2020/1/1")]
[assembly: AttendeeCustomProperty("Badge", DataType.String, IsMandatory = true)]

namespace Tests.Framework;

public class SchemaTests
{
    /// <summary>
    /// Backs the Shift property. Even with a byte underlying type, the enum's members are listed as
    /// ID-name pairs.
    /// </summary>
    public enum ShiftKind : byte { Day = 1, Night = 2 }
    public enum TeamKind { Red = 1, Blue = 2 }

    /// <summary>
    /// Declares no members of its own; all of its properties come from the assembly attributes.
    /// </summary>
    public class Attendee : EntityModel<AttendeeCustomPropertyAttribute>
    {
    }

    /// <summary>
    /// The Schema positions are declared as 2, 3, 5 and 4, and NotInSchema carries no attribute, so
    /// it must be left out.
    /// </summary>
    public class Terminal : DeviceBaseModel
    {
        [Schema(2, "Serial number", "Printed on the back")]
        public string Serial { get; set; }

        [Schema(3, "Port")]
        public int Port { get; set; }

        [Schema(5, "Installed")]
        public DateTime Installed { get; set; }

        [Schema(4, "Door")]
        public DoorOptions Door { get; set; }

        public string NotInSchema { get; set; }
    }

    public class DoorOptions
    {
    }

    [Fact]
    public void GetSchema_lists_the_marked_properties_with_their_data_types()
    {
        var schema = SchemaAttribute.GetSchema<Terminal>().ToDictionary(n => n.Name);
        // Name is inherited from DeviceBaseModel and is listed with the marked properties. The
        // keys are sorted because the test doesn't check the order GetSchema returns.
        Assert.Equal(new[] { "Door", "Installed", "Name", "Port", "Serial" }, schema.Keys.Order());
        Assert.Equal((true, DataType.String, "Serial number", "Printed on the back"), (schema["Serial"].IsDataEntry, schema["Serial"].DataType, schema["Serial"].Description, schema["Serial"].Tip));
        Assert.Equal((DataType.Date, true), (schema["Installed"].DataType, schema["Installed"].IsDataEntry));
        Assert.Equal((DataType.Integer, true), (schema["Port"].DataType, schema["Port"].IsDataEntry));
        Assert.Equal("Name", schema["Name"].Description);
        // Door's type is a class rather than a simple value, so Door is listed but not as a
        // data-entry field.
        Assert.False(schema["Door"].IsDataEntry);
    }

    [Fact]
    public void Entity_properties_come_from_assembly_attributes_and_are_validated()
    {
        // Age is described by the key Attendee_Age. Properties backed by an enum become Selective,
        // with the enum's members as their constraints.
        var schema = EntityModel<AttendeeCustomPropertyAttribute>.GetSchema(0).ToDictionary(n => n.Name);
        Assert.Equal((DataType.Integer, "Attendee_Age"), (schema["Age"].DataType, schema["Age"].Description));
        Assert.Equal(DataType.Selective, schema["Shift"].DataType);
        Assert.Equal(new[] { (1, "Day"), (2, "Night") }, schema["Shift"].Constraints.Select(n => (n.ID, n.Name)));
        Assert.Equal(new[] { (1, "Red"), (2, "Blue") }, schema["Team"].Constraints.Select(n => (n.ID, n.Name)));

        var attendee = new Attendee();
        attendee.SetValue("Age", 30);
        attendee.SetValue("Nickname", "Bob");
        // The indexer takes text, while SetValue stores a typed value that GetValue<int> reads
        // back further down.
        attendee["Shift"] = "2";
        attendee["Team"] = "1";
        attendee["Joined"] = "2024/3/7";
        var messages = new List<(string, object)>();
        // Badge is mandatory and has no value, so validation fails with one message that shows the
        // null as <NULL>.
        Assert.False(EntityModel<AttendeeCustomPropertyAttribute>.Validate(attendee, messages));
        Assert.Equal("'<NULL>' is not a valid value of Badge.", messages.Single().Item1);
        attendee["Badge"] = "B7";
        messages.Clear();
        Assert.True(EntityModel<AttendeeCustomPropertyAttribute>.Validate(attendee, messages));
        Assert.Equal(30, attendee.GetValue<int>("Age"));

        attendee.SetValue("Age", 12);
        // messages isn't cleared here. That works because the successful Validate above added
        // nothing. Age 12 is below the Min of 18.
        Assert.False(EntityModel<AttendeeCustomPropertyAttribute>.Validate(attendee, messages));
        Assert.Equal("12 of Age must be at least 18.", messages.Single().Item1);

        attendee.SetValue("Age", 30);
        attendee["Shift"] = "3";
        messages.Clear();
        Assert.False(EntityModel<AttendeeCustomPropertyAttribute>.Validate(attendee, messages));
        Assert.Equal("'3' is not a valid value of Shift.", messages.Single().Item1);

        attendee["Shift"] = "1";
        // Roberto has seven characters, more than the Max of 5 for this String property, while Bob
        // passed.
        attendee.SetValue("Nickname", "Roberto");
        Assert.False(EntityModel<AttendeeCustomPropertyAttribute>.Validate(attendee, messages));
    }

    [Fact]
    public void Entity_json_keeps_nested_values_as_valid_json()
    {
        var options = new System.Text.Json.JsonSerializerOptions { Converters = { new EntityModelJsonConverter<Attendee>() } };
        // Extra isn't a declared property, yet it is read. The escaped quotes in Nickname are
        // unescaped into the stored string.
        var attendee = System.Text.Json.JsonSerializer.Deserialize<Attendee>("{\"Nickname\":\"say \\\"hi\\\"\",\"Extra\":{\"a\":1,\"b\":\"x\",\"c\":[true,2,{\"x\":1},3,null]}}", options);
        Assert.Equal("say \"hi\"", attendee.GetValue<string>("Nickname"));
        // The nested value is kept as compact JSON text, with the array's mixed items and its null
        // intact.
        Assert.Equal("{\"a\":1,\"b\":\"x\",\"c\":[true,2,{\"x\":1},3,null]}", attendee["Extra"]);
        // A JSON null reads as a null entity, and a null entity writes as null.
        Assert.Null(System.Text.Json.JsonSerializer.Deserialize<Attendee>("null", options));
        Assert.Equal("null", System.Text.Json.JsonSerializer.Serialize<Attendee>(null, options));
    }
}
