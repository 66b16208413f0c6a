// Stand-in for the maker's micro-service framework (not served by any registry): hosts the
// controllers of CollectControllerTypes() on ASP.NET Core (Kestrel).
//   Route:      "/{controller name}" plus "/{route}" when the Http* attribute names one.
//   Parameters: simple types (numbers, bool, string, DateTime, enums and their nullables) from the
//               query string by name, case-insensitive; other types from the JSON body (on a GET, from
//               the query string's names).
//   Response:   the status code of the returned IResult. When the action has out parameters and
//               succeeds, the body is one JSON object with a member per out parameter; otherwise it
//               is the IResult's own value. JSON uses ASP.NET Core's web defaults.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Minolin.MicroService.ServiceModel;

public abstract class WebApiBackgroundService : BackgroundService
{
    private static readonly JsonSerializerOptions JsonOptions = JsonSerializerOptions.Web;
    private readonly IWebApiSettings prvSettings;
    private WebApplication? prvApplication;

    protected WebApiBackgroundService(IServiceProvider serviceProvider, LoggerBase loggerBase, IServiceDiscovery discovery, IWebApiSettings webApiSettings)
    {
        prvSettings = webApiSettings;
    }

    /// <summary>
    /// The controller classes whose actions the web API serves.
    /// </summary>
    protected virtual List<Type> CollectControllerTypes() => new List<Type>();

    /// <summary>
    /// Starts the web host and returns once it listens.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://{prvSettings.Host}:{prvSettings.Port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var application = builder.Build();
        foreach (var type in CollectControllerTypes())
        {
            var controller = type.GetCustomAttribute<ControllerAttribute>();
            if (controller == null) continue;
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var http = method.GetCustomAttribute<HttpMethodAttribute>();
                if (http == null) continue;
                string pattern = "/" + controller.Name + (string.IsNullOrEmpty(http.Route) ? "" : "/" + http.Route);
                application.MapMethods(pattern, new[] { http.Method }, (HttpContext context) => InvokeAsync(context, type, method));
            }
        }
        await application.StartAsync(stoppingToken);
        prvApplication = application;
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        if (prvApplication != null)
        {
            await prvApplication.StopAsync(cancellationToken);
            await prvApplication.DisposeAsync();
            prvApplication = null;
        }
        await base.StopAsync(cancellationToken);
    }

    private async Task InvokeAsync(HttpContext context, Type type, MethodInfo method)
    {
        var parameters = method.GetParameters();
        var arguments = new object?[parameters.Length];
        JsonNode? body = null;
        IResult result;
        try
        {
            string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            if (!string.IsNullOrWhiteSpace(text))
                body = JsonNode.Parse(text);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut) continue;
                var parameterType = parameters[i].ParameterType;
                if (IsSimple(parameterType))
                    arguments[i] = FromText(context.Request.Query[parameters[i].Name!].FirstOrDefault(), parameterType);
                else if (HttpMethods.IsGet(context.Request.Method))
                    arguments[i] = FromQuery(context.Request.Query, parameterType);
                else
                    arguments[i] = body?.Deserialize(parameterType, JsonOptions);
            }
            var controller = Activator.CreateInstance(type, this);
            var returned = method.Invoke(controller, arguments);
            if (returned is Task task)
            {
                await task;
                returned = task.GetType().GetProperty("Result")?.GetValue(task);
            }
            result = returned as IResult ?? Results.Ok(returned);
        }
        catch (Exception exception) when (exception is JsonException or FormatException or OverflowException or ArgumentException)
        {
            result = Results.BadRequest(new HttpError<string>(exception.Message));
        }
        catch (TargetInvocationException exception)
        {
            result = Results.Problem(exception.InnerException?.Message, statusCode: 500);
        }

        int status = (result as IStatusCodeHttpResult)?.StatusCode ?? StatusCodes.Status200OK;
        var outs = parameters.Where(n => n.IsOut).ToList();
        if (outs.Count > 0 && status >= 200 && status < 300)
        {
            var members = outs.ToDictionary(n => n.Name!, n => arguments[n.Position]);
            await Results.Json(members, JsonOptions, statusCode: status).ExecuteAsync(context);
        }
        else
        {
            await result.ExecuteAsync(context);
        }
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
    }

    private static object? FromText(string? text, Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (string.IsNullOrEmpty(text))
            return underlying != null || !type.IsValueType ? null : Activator.CreateInstance(type);
        type = underlying ?? type;
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type == typeof(DateTime)) return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        if (type == typeof(Guid)) return Guid.Parse(text);
        return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A model of a GET, built from the query values named as its properties.
    /// </summary>
    private static object? FromQuery(IQueryCollection query, Type type)
    {
        if (query.Count == 0) return null;
        var model = Activator.CreateInstance(type);
        foreach (var property in type.GetProperties().Where(n => n.CanWrite && IsSimple(n.PropertyType)))
        {
            if (query.TryGetValue(property.Name, out var value))
                property.SetValue(model, FromText(value.FirstOrDefault(), property.PropertyType));
        }
        return model;
    }
}
