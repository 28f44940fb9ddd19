/*
 * File-based app that sends a GET to each command-line URL through a named HttpClient with
 * Telvalor logging and writes the records to the console.
 */
#:project ../src/Telvalor.Extensions.Logging.Http.csproj
#:package Microsoft.Extensions.Logging.Console@10.0.15
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telvalor.Extensions.Logging.Http;

var services = new ServiceCollection().AddLogging(logging => logging.AddConsole());
services.AddHttpClient("example").AddTelvalorLogging<Program>();
using var provider = services.BuildServiceProvider();
var client = provider.GetRequiredService<IHttpClientFactory>().CreateClient("example");
foreach (var url in args)
{
    // Swallowing request failures lets the remaining URLs still run.
    try { using var response = await client.GetAsync(url); }
    catch (HttpRequestException) { }
}
