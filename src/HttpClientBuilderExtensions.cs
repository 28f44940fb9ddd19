using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Telvalor.Extensions.Logging.Http;

public static class HttpClientBuilderExtensions
{
    /// <summary>
    /// Initializes an <see cref="TelvalorHttpClientLogger{T}" />.
    /// </summary>
    /// <typeparam name="T">Client name type to log all request as one client</typeparam>
    public static IHttpClientBuilder AddTelvalorLogging<T>(this IHttpClientBuilder builder)
    {
        builder.Services.TryAddScoped<TelvalorHttpClientLogger<T>>();
        // Clears the default loggers so only this logger writes entries.
        builder.RemoveAllLoggers();
        // Wrapping the whole handler pipeline makes elapsed cover every added handler.
        builder.AddLogger<TelvalorHttpClientLogger<T>>(wrapHandlersPipeline: true);

        return builder;
    }
}
