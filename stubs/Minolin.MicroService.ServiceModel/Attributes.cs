// Stand-in for the maker's micro-service framework (not served by any registry): the controller and
// action attributes that WebApiBackgroundService maps to routes.
namespace Minolin.MicroService.ServiceModel;

/// <summary>
/// Marks a controller class; its actions are routed under "/{name}".
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ControllerAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>
/// Marks an action for one HTTP verb, under "/{controller}" or "/{controller}/{route}".
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public abstract class HttpMethodAttribute(string method, string? route, string? contentType) : Attribute
{
    public string Method { get; } = method;
    public string? Route { get; } = route;
    public string? ContentType { get; } = contentType;
}

public class HttpGetAttribute : HttpMethodAttribute
{
    public HttpGetAttribute(string? route = null, string? contentType = null) : base("GET", route, contentType) { }

    /// <summary>
    /// The third value is kept as given; no caller shows what it means.
    /// </summary>
    public HttpGetAttribute(string? route, string? contentType, bool option) : base("GET", route, contentType)
    {
        Option = option;
    }

    public bool? Option { get; }
}

public class HttpPostAttribute(string? route = null, string? contentType = null) : HttpMethodAttribute("POST", route, contentType);

public class HttpPutAttribute(string? route = null, string? contentType = null) : HttpMethodAttribute("PUT", route, contentType);

public class HttpDeleteAttribute(string? route = null, string? contentType = null) : HttpMethodAttribute("DELETE", route, contentType);

/// <summary>
/// An error body: { "error": … }.
/// </summary>
public class HttpError<T>(T error)
{
    public T Error { get; } = error;
}
