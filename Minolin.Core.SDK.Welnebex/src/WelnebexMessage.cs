using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// One message of the SDK's protocol, sent as one JSON text frame over the terminal's WebSocket. A
    /// request carries a new ID and the command (action | subject); the terminal answers with the same
    /// ID and command, the result in Data or a text in Error. List results come as pages of a JSON array
    /// with More set on every page but the last. A terminal's own TRAFFIC message is a real-time punch,
    /// answered with Access and Message.
    /// </summary>
    internal class WelnebexMessage
    {
        public long ID { get; set; }
        public WelnebexCMD Command { get; set; }
        public JToken Data { get; set; }
        public bool More { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Reads and writes the DTOs whose shape Json.NET can't round-trip as they are.
        /// </summary>
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new MACConverter(), new IPConverter(), new AccessGroupConverter(), new AccessGroupIDConverter(), new HolidaysConverter(), new UserConverter() }
        });

        #region Converters
        /// <summary>
        /// MAC as its text, e.g. "00-1A-2B-3C-4D-5E".
        /// </summary>
        class MACConverter : JsonConverter<MAC>
        {
            public override MAC ReadJson(JsonReader reader, Type objectType, MAC existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return reader.Value is string value ? MAC.FromString(value) : null;
            }
            public override void WriteJson(JsonWriter writer, MAC value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
        /// <summary>
        /// IPWelnebex as its dotted text.
        /// </summary>
        class IPConverter : JsonConverter<IPWelnebex>
        {
            public override IPWelnebex ReadJson(JsonReader reader, Type objectType, IPWelnebex existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return reader.Value is string value ? new IPWelnebex(value) : null;
            }
            public override void WriteJson(JsonWriter writer, IPWelnebex value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
        /// <summary>
        /// AccessGroup as the array of its nine group flags.
        /// </summary>
        class AccessGroupConverter : JsonConverter<AccessGroup>
        {
            public override AccessGroup ReadJson(JsonReader reader, Type objectType, AccessGroup existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var flags = serializer.Deserialize<bool[]>(reader);
                if (flags == null) return null;
                var group = new AccessGroup();
                for (int i = 0; i < flags.Length; i++) group[i] = flags[i];
                return group;
            }
            public override void WriteJson(JsonWriter writer, AccessGroup value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, Enumerable.Range(0, 9).Select(n => value[n]));
            }
        }
        /// <summary>
        /// AccessGroupID as its UID; the read value keeps the UID it was sent with.
        /// </summary>
        class AccessGroupIDConverter : JsonConverter<AccessGroupID>
        {
            public override AccessGroupID ReadJson(JsonReader reader, Type objectType, AccessGroupID existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.Value == null) return null;
                var group = (AccessGroupID)Activator.CreateInstance(typeof(AccessGroupID), true);
                typeof(AccessGroupID).GetField("prvUID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(group, Convert.ToByte(reader.Value));
                return group;
            }
            public override void WriteJson(JsonWriter writer, AccessGroupID value, JsonSerializer serializer)
            {
                writer.WriteValue(value.UID);
            }
        }
        /// <summary>
        /// Holidays as the array of its days.
        /// </summary>
        class HolidaysConverter : JsonConverter<Holidays>
        {
            public override Holidays ReadJson(JsonReader reader, Type objectType, Holidays existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var days = serializer.Deserialize<Holiday[]>(reader);
                if (days == null) return null;
                var holidays = new Holidays();
                foreach (var day in days) holidays.Add(day);
                return holidays;
            }
            public override void WriteJson(JsonWriter writer, Holidays value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, Enumerable.Range(0, value.CountDay).Select(n => value[(ushort)n]));
            }
        }
        /// <summary>
        /// User through its full constructor; it is written as its properties.
        /// </summary>
        class UserConverter : JsonConverter<User>
        {
            public override bool CanWrite => false;
            public override User ReadJson(JsonReader reader, Type objectType, User existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var user = JToken.Load(reader) as JObject;
                if (user == null) return null;
                return new User(user.Value<string>(nameof(User.Face)) is string face ? Convert.FromBase64String(face) : null,
                    user.Value<string>(nameof(User.Finger)) is string finger ? Convert.FromBase64String(finger) : null,
                    user.Value<int?>(nameof(User.Password)), user.Value<long?>(nameof(User.Card)), user.Value<long>(nameof(User.UserID)),
                    user.Value<string>(nameof(User.Name)), user.Value<string>(nameof(User.AliasID)), user.Value<bool>(nameof(User.Admin)),
                    user.Value<bool>(nameof(User.Enable)), (VerifyMode)user.Value<int>(nameof(User.VerifyMode)),
                    (IdentificationType)user.Value<int>(nameof(User.IdentificationType)));
            }
            public override void WriteJson(JsonWriter writer, User value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
