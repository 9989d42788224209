/*
 * Tests the shared web filters and the configuration helper without a server: each context is
 * built from a DefaultHttpContext with empty route data and an empty action descriptor, the filter
 * is called directly and its result inspected. The assembly attribute turns off parallel runs for
 * every test class here, because they share the API, the camera and files beside the test binary.
 */
using Framework.Core.Config;
using Framework.Core.Web;
using FluentValidation.Results;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaptureHost.Tests;

public class FrameworkCoreTests
{
    private static ActionContext NewActionContext() =>
        new(new DefaultHttpContext(), new RouteData(), new ActionDescriptor());

    private static ExceptionContext Throw(Exception ex) =>
        new(NewActionContext(), new List<IFilterMetadata>()) { Exception = ex };

    [Fact]
    public async Task ExceptionFilter_AnswersUnhandledWith500AndValidationWith400()
    {
        var filter = new ExceptionFilter(NullLogger<ExceptionFilter>.Instance);

        // Any other exception becomes a JSON 500 with a fixed message and is marked handled.
        var crash = Throw(new InvalidOperationException("boom"));
        await filter.OnExceptionAsync(crash);
        var error = Assert.IsType<JsonResult>(crash.Result);
        Assert.Equal(500, error.StatusCode);
        Assert.Equal("内部错误,未处理的异常。", error.Value);
        Assert.True(crash.ExceptionHandled);

        // A validation exception becomes a 400 whose value is a list of anonymous objects with
        // PropertyName and Msg; an anonymous object's ToString prints its members in the form
        // checked below.
        var invalid = Throw(new FluentValidation.ValidationException(new[] { new ValidationFailure("Exposure", "too high") }));
        await filter.OnExceptionAsync(invalid);
        var bad = Assert.IsType<JsonResult>(invalid.Result);
        Assert.Equal(400, bad.StatusCode);
        var item = Assert.Single((IEnumerable<object>)bad.Value!);
        Assert.Equal("{ PropertyName = Exposure, Msg = too high }", item.ToString());
    }

    [Fact]
    public async Task ResultFilter_TurnsObjectResultIntoJsonAndKeepsItsStatus()
    {
        // An ObjectResult with value 42 and status 201 must come out as a JsonResult keeping both.
        var context = new ResultExecutingContext(NewActionContext(), new List<IFilterMetadata>(), new ObjectResult(42) { StatusCode = 201 }, new object());
        await new ResultFilter().OnResultExecutionAsync(context, () =>
            Task.FromResult(new ResultExecutedContext(NewActionContext(), new List<IFilterMetadata>(), context.Result, context.Controller)));

        var json = Assert.IsType<JsonResult>(context.Result);
        Assert.Equal(42, json.Value);
        Assert.Equal(201, json.StatusCode);
    }

    [Fact]
    public void ConfigurationHelper_IsNullWithoutConfigFolderAndLetsTheEnvironmentFileOverride()
    {
        // Moves any shipped Config folder aside so the helper finds none, and restores it in
        // finally.
        var folder = Path.Combine(AppContext.BaseDirectory, "Config");
        var shipped = folder + ".shipped";
        if (Directory.Exists(folder))
            Directory.Move(folder, shipped);
        try
        {
            var helper = new ConfigurationHelper();
            // With no folder both Load and Get give null rather than throwing.
            Assert.Null(helper.Load("helper"));
            Assert.Null(helper.Get<Dictionary<string, string>>("helper"));

            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "helper.json"), """{ "Level": "Debug", "Sink": "Console" }""");
            File.WriteAllText(Path.Combine(folder, "helper.Production.json"), """{ "Level": "Error" }""");

            // The test expects the name Helper to find helper.json even though the case differs.
            Assert.Equal("Debug", helper.Load("Helper")!["Level"]);
            // With an environment name, helper.Production.json is laid over helper.json: Level
            // becomes Error while Sink stays Console.
            var merged = helper.Get<Dictionary<string, string>>("Helper", "Production")!;
            Assert.Equal("Error", merged["Level"]);
            Assert.Equal("Console", merged["Sink"]);
        }
        finally
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            if (Directory.Exists(shipped))
                Directory.Move(shipped, folder);
        }
    }
}
