using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Minolin.MicroService.Device.Models;

namespace Minolin.MicroService.Device.Definitions;

/// <summary>
/// Entity model displays how simple it can be to defne entities, define which properties they will have, how
/// it is they will be serialized to json and saved wherever they are needed to be saved and how they will be
/// loaded into memory in the run time.
/// 
/// Please check DataManager class from Minolin.MicroService.Device.DataManagement assembly to see how it
/// uses these entities
/// 
/// Entity Defintion:
/// An entity has a set of properties which can have a value. Properties can be anything like a string
/// a number, or even a json object in the form of string. Their intention is to define an object which does not
/// rely on the perticulat structure of json. This way it can be saved and used easily. 
/// </summary>
public abstract class EntityModel : IEnumerable<string>
{
    #region Property Indexers

    /// <summary>
    /// This holds the only state an entity has. Every key comes from GetProperties when the entity
    /// is built, and each value is raw JSON text or null.
    /// </summary>
    private readonly Dictionary<string, string?> prvProperties;

    protected internal abstract Dictionary<string, string?> GetProperties();

    /// <summary>
    /// The constructor calls an abstract member, so GetProperties runs before any derived
    /// constructor body. It must not rely on instance fields.
    /// </summary>
    internal EntityModel()
    {
        prvProperties = GetProperties();
    }

    /// <summary>
    /// Value of a property. It is in json format
    /// Each property of this entity can take a json value
    /// </summary>
    /// <param name="name">The name of property, available from ID field</param>
    public string? this[string name]
    {
        // An unknown name throws KeyNotFoundException, because the dictionary indexer is used as
        // is.
        get => prvProperties[name];
        // Setting a name that is not in the schema adds a new key rather than failing, and that
        // key is then enumerated and serialized.
        set => prvProperties[name] = value;
    }

    #endregion;

    IEnumerator<string> IEnumerable<string>.GetEnumerator()
    {
        return prvProperties.Keys.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return prvProperties.Keys.GetEnumerator();
    }

    /// <summary>
    /// Replaces every property with those of the model, including keys that this type's schema does
    /// not define. Values are string references, so sharing them is harmless.
    /// </summary>
    public EntityModel LoadFrom<T>(T model) where T : EntityModel
    {
        prvProperties.Clear();
        foreach (var item in model.prvProperties)
        {
            prvProperties.Add(item.Key, item.Value);
        }

        return this;
    }

    public EntityModel Clone()
    {
        // This needs a public parameterless constructor on the runtime type; otherwise Activator
        // throws.
        var ret = (EntityModel)Activator.CreateInstance(GetType())!;
        foreach (var item in prvProperties.Keys)
        {
            ret[item] = prvProperties[item];
        }

        return ret;
    }
}

public abstract class EntityModel<A> : EntityModel where A : EntityCustomPropertyAttribute
{
    #region Properties

    /// <summary>
    /// This property returns a dictionary of all properties defined in this particular model
    /// Each attribute of this type defines a property
    /// </summary>
    private readonly static System.Collections.ObjectModel.ReadOnlyDictionary<string, A> PropertiesPrivate;

    /// <summary>
    /// Gets data schema of the entity
    /// </summary>
    /// <param name="typeID">The ID f the entity type if device. 0 if the entity is a device type</param>
    /// <returns></returns>
    public static List<DataSchemaModel> GetSchema(byte typeID)
    {
        // For example, typeID 0 returns every property. typeID 3 returns only properties with no
        // SupportedDeviceTypes list or with 3 in that list.
        return typeID == 0 ?
            //Return all properties if typeID is 0
            PropertiesPrivate.Select(n => new DataSchemaModel
            {
                Name = n.Value.Name,
                Description = n.Value.Description,
                Tip = n.Value.Tip,
                IsDataEntry = n.Value.IsDataEntry,
                DataType = n.Value.DataType,
                CategoryID = n.Value.CategoryID,
                Constraints = n.Value.Constraints?.Select(constraint => new PropertyConstraintModel { ID = constraint.ID, Name = constraint.Name }).ToList()
            }).ToList() :
             //Return specific properties if typeID is given
             PropertiesPrivate
            .Where(n => n.Value.SupportedDeviceTypes == null || n.Value.SupportedDeviceTypes.Any(m => m == typeID))
            .Select(n => new DataSchemaModel
            {
                Name = n.Value.Name,
                Description = n.Value.Description,
                Tip = n.Value.Tip,
                IsDataEntry = n.Value.IsDataEntry,
                DataType = n.Value.DataType,
                CategoryID = n.Value.CategoryID,
                Constraints = n.Value.Constraints?.Select(constraint => new PropertyConstraintModel { ID = constraint.ID, Name = constraint.Name }).ToList()
            }).ToList();
    }

    /// <summary>
    /// This runs once per closed generic type and reads the attributes of assemblies already loaded
    /// at that moment. Assemblies loaded later are never seen. Two attributes with the same Name
    /// make ToDictionary throw, and so does the type initializer.
    /// </summary>
    static EntityModel()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        PropertiesPrivate = new System.Collections.ObjectModel.ReadOnlyDictionary<string, A>(assemblies.SelectMany(n => n.GetCustomAttributes<A>()).ToDictionary(n => n.Name, n => n));
    }

    #endregion;

    #region Properties Indexers

    /// <summary>
    /// This function is uses in entity base initialization. All properties are set to their default value
    /// </summary>
    protected internal sealed override Dictionary<string, string?> GetProperties()
    {
        // Each new entity starts with one key per schema property, set to that attribute's
        // Default.
        return PropertiesPrivate.ToDictionary(n => n.Key, n => n.Value.Default);
    }

    /// <summary>
    /// Gets the value of a property and deserializes the value into the given template
    /// </summary>
    /// <param name="name">Name of the property</param>
    /// <returns></returns>
    public V? GetValue<V>(string name)
    {
        var json = this[name];
        if (json == null)
        {
            return default;
        }

        // A stored JSON "null" literal is not caught by the check above; it is deserialized and
        // gives default for reference types.
        return JsonSerializer.Deserialize<V>(json);
    }

    /// <summary>
    /// Sets the value of the given property with the provided model
    /// </summary>
    /// <typeparam name="V"></typeparam>
    /// <param name="name">Name of the property</param>
    /// <param name="value">The model to be serialized and assigned</param>
    public void SetValue<V>(string name, V? value)
    {
        // A null value removes the property's JSON entirely instead of storing the literal "null",
        // so Write omits it.
        if (value == null)
        {
            this[name] = null;
            return;
        }

        this[name] = JsonSerializer.Serialize<V>(value);
    }

    /// <summary>
    /// This function checks all the properties of this model and calls their validation function. If all of the
    /// properties are validated as true, then it returns true and if not it returns false
    /// </summary>
    /// <param name="messages">
    /// This list gets filled with the name of all properties which are not validated
    /// </param>
    /// <returns></returns>
    internal static bool Validate<T>(T model, List<(string, object)> messages) where T : EntityModel
    {
        // All stops at the first property that fails, so messages holds only the failures found up
        // to that point, not every failure.
        return PropertiesPrivate.Values.All(n => n.CheckValue(model, messages));
    }
    
    #endregion

    public override string ToString()
    {
        // This yields entity-shaped JSON only if an EntityModelJsonConverter is registered for the
        // runtime type.
        return JsonSerializer.Serialize(this);
    }
}

/// <summary>
/// A set of external functions for EntityModel Abstract class to be used with different instances of type EntityModel
/// These functions should basically deal with json object values passed to entity models.
/// </summary>
public static class EntityModelExtension
{
    /// <summary>
    /// Gets the value of a property and deserializes the value into the given template
    /// </summary>
    /// <param name="name">Name of the property</param>
    /// <returns></returns>
    public static V? GetValue<V>(this EntityModel entity, string name)
    {
        var json = entity[name];
        if (json == null)
        {
            return default;
        }

        return JsonSerializer.Deserialize<V>(json);
    }

    /// <summary>
    /// Sets the value of the given property with the provided model
    /// </summary>
    /// <typeparam name="V"></typeparam>
    /// <param name="name">Name of the property</param>
    /// <param name="value">The model to be serialized and assigned</param>
    public static void SetValue<V>(this EntityModel entity, string name, V? value)
    {
        if (value == null)
        {
            entity[name] = null;
            return;
        }

        entity[name] = JsonSerializer.Serialize<V>(value);
    }

    public static IEnumerable<T> To<T>(IEnumerable<EntityModel> e) where T : EntityModel
    {
        foreach (var item in e)
        {
            yield return item.To<T>();
        }
    }

    public static T To<T>(this EntityModel e) where T : EntityModel
    {
        // Requires a public parameterless constructor on T. The copy keeps the source's keys even
        // if T's schema differs.
        var ret = Activator.CreateInstance<T>();
        ret.LoadFrom(e);

        return ret;
    }

    public static Microsoft.AspNetCore.Http.IResult ToServerError(this Exception exception)
    {
        // The exception message is left out of the 500 response, and only Exception.Data goes out
        // as extensions. A Data key whose ToString repeats an earlier one makes ToDictionary
        // throw.
        return Results.Problem(
        detail: null,
        instance: null,
        statusCode: 500,
        title: null,
        type: null,
        extensions: exception.Data.Cast<System.Collections.DictionaryEntry>().ToDictionary(n => n.Key.ToString()!, n => n.Value)
        );
    }

    public static Microsoft.AspNetCore.Http.IResult ToUnprocessable(this Exception exception)
    {
        // Unlike ToServerError, the message is exposed as the detail, because 422 is meant for
        // errors the caller can act on.
        return Results.Problem(
        detail: exception.Message,
        instance: null,
        statusCode: 422,
        title: null,
        type: null,
        extensions: exception.Data.Cast<System.Collections.DictionaryEntry>().ToDictionary(n => n.Key.ToString()!, n => n.Value)
        );
    }
}

/// <summary>
/// Provides json serialization and deserialization for EntityModel. EntityModel must be serialized as normal
/// json model and deserialized the same. This class relies on the fact that properties on any
/// EntityModel object are all written as property name and property value pair. That way, when a property is being
/// set, the property value can be in any format ( like a simple number or json object ) then it should be
/// provided as json value
/// </summary>
/// <typeparam name="T"></typeparam>
public class EntityModelJsonConverter<T> : JsonConverter<T> where T : EntityModel, new()
{
    /// <summary>
    /// With HandleNull, Read also receives a JSON null token, read as a null entity, and Write a
    /// null entity, written as null.
    /// </summary>
    public override bool HandleNull => true;

    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        string? currentName = null; //Current property name
        string? currentName2 = null; //Current property name inside other object and array
        T ret = new(); //Entity to be filled
        // depth counts the nesting inside one top-level property value. 0 means the reader is
        // directly in the entity object.
        int depth = 0; //Keeps the depth value of the current property
        var currentvalue = new System.Text.StringBuilder(); //An string builder to make json from the values read by deserializer
        while (reader.Read())
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.StartObject:
                    // A nested object that is a member of another object needs its key written
                    // first; when it is an array element, currentName2 is null.
                    if (depth > 0 && currentName2 != null)
                    {
                        currentvalue.Append(JsonSerializer.Serialize(currentName2)).Append(':');
                    }

                    depth++;
                    currentvalue.Append('{');
                    currentName2 = null;
                    break;
                case JsonTokenType.EndObject:
                    // This EndObject closes the entity itself, and all properties have been read.
                    if (depth == 0)
                    {
                        return ret;
                    }

                    #region Gets rid of the last ',' and writes the property value into ret

                    // Values are written with a trailing comma, so the last one is trimmed before
                    // the closing brace. For example, {"a":1, becomes {"a":1}.
                    if (currentvalue[^1] == ',')
                    {
                        currentvalue.Remove(currentvalue.Length - 1, 1);
                    }

                    currentvalue.Append('}');
                    depth--;
                    if (depth == 0)
                    {
                        if (currentName == null)
                        {
                            throw new JsonException();
                        }

                        // The whole nested value is stored as compact JSON text under the
                        // top-level property name.
                        ret[currentName] = currentvalue.ToString();
                        currentName = null;
                        currentvalue.Clear();
                    }
                    else
                    {
                        // Still inside a nested value, so a separator follows, ready for a
                        // possible next sibling, which has its own name if any.
                        currentvalue.Append(',');
                        currentName2 = null;
                    }

                    #endregion;

                    break;
                case JsonTokenType.StartArray:
                    if (depth > 0 && currentName2 != null)
                    {
                        currentvalue.Append(JsonSerializer.Serialize(currentName2)).Append(':');
                    }

                    depth++;
                    currentvalue.Append('[');
                    currentName2 = null;
                    break;
                case JsonTokenType.EndArray:

                    #region Gets rid of the last ',' and writes the property value into ret

                    if (currentvalue[^1] == ',')
                    {
                        currentvalue.Remove(currentvalue.Length - 1, 1);
                    }

                    currentvalue.Append(']');
                    depth--;
                    if (depth == 0)
                    {
                        if (currentName == null)
                        {
                            throw new JsonException();
                        }

                        ret[currentName] = currentvalue.ToString();
                        currentName = null;
                        currentvalue.Clear();
                    }
                    else
                    {
                        currentvalue.Append(',');
                        currentName2 = null;
                    }

                    #endregion;

                    break;
                case JsonTokenType.PropertyName:
                    if (depth == 0)
                    {
                        // A top-level name selects the entity property. Deeper names are only
                        // written into the nested JSON text.
                        currentName = reader.GetString();
                    }
                    else
                    {
                        currentName2 = reader.GetString();
                    }

                    break;
                case JsonTokenType.Comment:
                    break;
                case JsonTokenType.String:
                case JsonTokenType.Number:
                case JsonTokenType.True:
                case JsonTokenType.False:
                case JsonTokenType.Null:
                    var valueJson = reader.TokenType switch
                    {
                        JsonTokenType.String => JsonSerializer.Serialize(reader.GetString()),
                        JsonTokenType.Number => System.Text.Encoding.UTF8.GetString(reader.ValueSpan),
                        JsonTokenType.True or JsonTokenType.False => JsonSerializer.Serialize(reader.GetBoolean()),
                        _ => null,
                    };

                    if (depth == 0)
                    {
                        if (currentName == null)
                        {
                            throw new JsonException();
                        }
                        ret[currentName] = valueJson;
                    }
                    else
                    {
                        // Array elements have no name. An object member uses currentName2, quoted.
                        // A separator follows, as after a nested value.
                        if (currentName2 == null)
                            currentvalue.Append(valueJson ?? "null").Append(',');
                        else
                            currentvalue.Append(JsonSerializer.Serialize(currentName2)).Append(':').Append(valueJson ?? "null").Append(',');
                    }

                    break;
            }
        }

        // Reached only when the input ends before the entity's closing brace.
        throw new JsonException("No end of object found");
    }


    /// <summary>
    /// Null properties are skipped. Stored values are written raw with no validation, so each one
    /// must already be valid JSON.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        foreach (var item in value)
        {
            var json = value[item];
            if (json != null)
            {
                writer.WritePropertyName(item);
                writer.WriteRawValue(json);
            }
        }

        writer.WriteEndObject();
    }
}
