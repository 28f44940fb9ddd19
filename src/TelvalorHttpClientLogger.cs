/*
 * Logs the start, success and failure of each outgoing HTTP request under a logger category taken
 * from T, so all requests share one category whatever client sends them. Every entry names the
 * request by the scheme, host, path and query built in GetFullPath.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Http.Logging;
using Microsoft.Extensions.Logging;

namespace Telvalor.Extensions.Logging.Http;

public class TelvalorHttpClientLogger<T>(ILoggerFactory loggerFactory): IHttpClientLogger
{
    private readonly ILogger<T> _logger = loggerFactory.CreateLogger<T>();
    
    public object LogRequestStart(HttpRequestMessage request)
    {
        _logger.LogInformation(
            "Sending HTTP request {Method} {FullPath}",
            request.Method, GetFullPath(request));

        // No per-request context is needed, because the stop and failure methods log only from
        // their own arguments.
        return null;
    }

    public void LogRequestStop(object context, HttpRequestMessage request, HttpResponseMessage response, TimeSpan elapsed)
    {
        _logger.LogInformation(
            "Received {StatusCodeInt} {StatusCodeString} from {FullPath} after {ElapsedMilliseconds}ms",
            (int)response.StatusCode, response.StatusCode, GetFullPath(request), elapsed.TotalMilliseconds.ToString("F1"));
    }

    public void LogRequestFailed(object context, HttpRequestMessage request, HttpResponseMessage response, Exception exception, TimeSpan elapsed)
    {
        _logger.LogError(
            exception,
            "Request to {FullPath} failed after {ElapsedMilliseconds}ms",
            GetFullPath(request), elapsed.TotalMilliseconds.ToString("F1"));
    }

    private static string GetFullPath(HttpRequestMessage request)
    {
        Uri requestUri = request.RequestUri!;
        // SchemeAndServer keeps any non-default port and drops user info. PathAndQuery adds the
        // escaped path and query but no fragment.
        return requestUri.GetComponents(
            UriComponents.SchemeAndServer,
            UriFormat.Unescaped) + requestUri.PathAndQuery;
    }
}
