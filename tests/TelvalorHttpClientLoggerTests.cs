/*
 * Drives AddTelvalorLogging through a real IHttpClientFactory pipeline where AnswerHandler answers
 * instead of the network. Setup wires fake logging and returns the client with the collector that
 * captures its records, and each test checks the messages, levels, category and exception that
 * come out.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Xunit;

namespace Telvalor.Extensions.Logging.Http.Tests;

public class TelvalorHttpClientLoggerTests
{
    private const string Url = "http://example.test:8080/items?page=2";
    /// <summary>
    /// Matches the elapsed-time suffix at the end of a message, such as "after 12.3ms": one or more
    /// digits, a dot and exactly one decimal.
    /// </summary>
    private const string Elapsed = @"after \d+\.\dms$";

    private static (HttpClient, FakeLogCollector) Setup(Func<HttpResponseMessage> answer)
    {
        var services = new ServiceCollection().AddLogging(logging => logging.AddFakeLogging());
        services.AddHttpClient("api")
            .AddTelvalorLogging<TelvalorHttpClientLoggerTests>()
            .AddHttpMessageHandler(() => new AnswerHandler(answer));
        var provider = services.BuildServiceProvider();
        return (provider.GetRequiredService<IHttpClientFactory>().CreateClient("api"), provider.GetFakeLogCollector());
    }

    [Fact]
    public async Task SuccessLogsOnlyStartAndCompletion()
    {
        // A 404 still counts as a completed exchange, so both records are expected at Information
        // level.
        var (client, logs) = Setup(() => new HttpResponseMessage(HttpStatusCode.NotFound));
        await client.GetAsync(Url);

        var records = logs.GetSnapshot();
        Assert.Collection(records,
            start => Assert.Equal($"Sending HTTP request GET {Url}", start.Message),
            stop => Assert.Matches($"^Received 404 NotFound from {Regex.Escape(Url)} " + Elapsed, stop.Message));
        Assert.All(records, record =>
        {
            Assert.Equal(LogLevel.Information, record.Level);
            Assert.Equal(typeof(TelvalorHttpClientLoggerTests).FullName, record.Category);
        });
    }

    [Fact]
    public async Task FailureLogsErrorWithExceptionAndRethrows()
    {
        var thrown = new HttpRequestException("refused");
        // The lambda throws while AnswerHandler calls it, before any task exists, so the exception
        // leaves SendAsync synchronously.
        var (client, logs) = Setup(() => throw thrown);

        // Assert.Same proves the original exception instance is rethrown, not wrapped or replaced.
        Assert.Same(thrown, await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(Url)));
        var failure = logs.LatestRecord;
        Assert.Equal(LogLevel.Error, failure.Level);
        Assert.Same(thrown, failure.Exception);
        Assert.Matches($"^Request to {Regex.Escape(Url)} failed " + Elapsed, failure.Message);
    }

    private class AnswerHandler(Func<HttpResponseMessage> answer) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(answer());
    }
}
