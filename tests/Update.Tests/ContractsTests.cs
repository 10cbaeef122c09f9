/*
 * Unit tests that pin the behaviour of shared helpers from CommonContracts through their outputs
 * only. They cover how stage progress maps to overall progress, time-based throttling, the
 * User-Agent format, when the profile-update event fires and how websocket addresses follow the
 * root URL.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonContracts;
using CommonContracts.Responses;
using CommonContracts.Security;
using CommonContracts.Settings;
using Xunit;

namespace Update.Tests;

public class ContractsTests
{
    [Fact]
    public void MultistageProgressHelper_MapsStepProgressOntoItsBand()
    {
        var reported = new List<float>();
        // The expected values fit 0.2 and 1.0 being the upper ends of two bands, 0–0.2 and
        // 0.2–1.0: half of step 0 gives 0.1, and half of step 1 gives 0.2 + 0.5 × 0.8 = 0.6.
        var helper = new MultistageProgressHelper(reported.Add, 0.2f, 1.0f);
        helper.OnStepProgress(0.5f);
        helper.CurrentStep = 1;
        helper.OnStepProgress(0.5f);
        // There is no step 5; the test expects it to be held at the last step, 1, where full
        // progress reports 1.0.
        helper.CurrentStep = 5;
        helper.OnStepProgress(1f);
        Assert.Equal(new[] { 0.1f, 0.6f, 1.0f }, reported);
        Assert.Equal(1, helper.CurrentStep);
        // A single band with no callback must accept progress without throwing.
        new MultistageProgressHelper(null, 1f).OnStepProgress(0.5f);
    }

    [Fact]
    public void Throttler_LetsOneCallThroughPerInterval()
    {
        // The second call, made at once, is refused; the 250 ms sleep has to outlast the interval
        // of 200, so the test takes that number as milliseconds.
        var throttler = new Throttler(200);
        Assert.True(throttler.Check());
        Assert.False(throttler.Check());
        Thread.Sleep(250);
        Assert.True(throttler.Check());
    }

    [Fact]
    public void UserAgentCalculator_FillsNameAndVersionIntoTheFormat()
    {
        var settings = new AppSettings();
        settings.Features.UserAgentAdditionalInfo = "{0} (extra)";
        settings.Ui.ApplicationName = "Launcher";
        settings.Runtime.Version = new Version(1, 2, 3, 4);
        Assert.Equal("Launcher 1.2.3.4 (extra)", UserAgentCalculator.GetUserAgent(settings));
    }

    [Fact]
    public async Task ClientContext_OnProfileUpdate_CallsTheHandlerForAUserOnly()
    {
        var context = new ClientContext();
        // Runs with no handler attached yet and must not throw.
        await context.OnProfileUpdate(new UserData());
        var seen = new List<UserData>();
        context.ProfileUpdated += user => { seen.Add(user); return Task.CompletedTask; };
        // A null user must not reach the handler, so seen ends up holding only data.
        await context.OnProfileUpdate(null);
        var data = new UserData { Id = "u1" };
        await context.OnProfileUpdate(data);
        Assert.Equal(new[] { data }, seen);
    }

    [Theory]
    [InlineData("https://host.example/", "wss://host.example/ws/web", "wss://host.example/ws/chat")]
    [InlineData("http://127.0.0.1:5000/", "ws://127.0.0.1:5000/ws/web", "ws://127.0.0.1:5000/ws/chat")]
    public void MainSettings_WebsocketAddressesFollowTheRoot(string root, string client, string chat)
    {
        // The socket scheme follows the root's (https to wss, http to ws), host and port are kept,
        // and /ws/web or /ws/chat is added.
        var main = new MainSettings { Root = root };
        Assert.Equal(client, main.ClientWebsocketUri);
        Assert.Equal(chat, main.ChatWebsocketUri);
    }
}
