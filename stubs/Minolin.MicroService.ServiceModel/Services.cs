// Stand-in for the maker's micro-service framework (not served by any registry): settings, logging
// and discovery registrations. Discovery of other services is not rebuilt: IServiceDiscovery is a
// plain stand-in that finds nothing.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Minolin.MicroService.ServiceModel;

/// <summary>
/// Where the web API listens.
/// </summary>
public interface IWebApiSettings
{
    string Host { get; }
    int Port { get; }
    string Name { get; }
    string Description { get; }
}

public class WebApiSettings : IWebApiSettings
{
    public const string DefaultHost = "127.0.0.1";
    public const int DefaultPort = 5080;

    public required string Host { get; init; }
    public required int Port { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }

    /// <summary>
    /// Each null value takes its default (127.0.0.1, port 5080).
    /// </summary>
    public static WebApiSettings CreateDefaultSettings(string? host, int? port, string? name, string? description)
    {
        return new WebApiSettings
        {
            Host = host ?? DefaultHost,
            Port = port ?? DefaultPort,
            Name = name ?? "Device Service",
            Description = description ?? string.Empty
        };
    }

    /// <summary>
    /// Reads the "WebApi" section (Host, Port, Name, Description).
    /// </summary>
    public static WebApiSettings FromConfiguration(IConfiguration configuration)
    {
        var section = configuration.GetSection("WebApi");
        return CreateDefaultSettings(section["Host"], section.GetValue<int?>("Port"), section["Name"], section["Description"]);
    }
}

/// <summary>
/// Discovery of other services; not rebuilt here.
/// </summary>
public interface IServiceDiscovery
{
}

public class ServiceDiscovery : IServiceDiscovery
{
}

public enum LoggingLevel
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical
}

public abstract class LoggerBase
{
    protected LoggerBase(LoggingLevel level, bool enabled)
    {
        Level = level;
        Enabled = enabled;
    }

    public LoggingLevel Level { get; }
    public bool Enabled { get; }
}

public class FileLogger(LoggingLevel level, bool enabled, string name) : LoggerBase(level, enabled)
{
    public string Name { get; } = name;
}

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the web API settings: the given ones, or with null those of the registered
    /// IConfiguration.
    /// </summary>
    public static IServiceCollection ConfigureDefaultWebApiSettings(this IServiceCollection services, IWebApiSettings? settings)
    {
        if (settings != null)
            return services.AddSingleton(settings);
        return services.AddSingleton<IWebApiSettings>(n => WebApiSettings.FromConfiguration(n.GetRequiredService<IConfiguration>()));
    }

    public static IServiceCollection ConfigureDefaultLoggerSettings(this IServiceCollection services)
    {
        return services.AddLogging();
    }

    public static IServiceCollection ConfigureLoggerClient(this IServiceCollection services)
    {
        return services.AddSingleton<LoggerBase>(new FileLogger(LoggingLevel.Information, true, "Service Log"));
    }

    public static IServiceCollection ConfigureDiscovery(this IServiceCollection services)
    {
        return services.AddSingleton<IServiceDiscovery, ServiceDiscovery>();
    }
}
