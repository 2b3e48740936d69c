/*
 * Tests the service container (QvsServiceProvider built through ContextBuilder), the shared and
 * single context registries, and the user settings repository. The nested Service types write
 * their construction and disposal into one shared Log, so tests can assert order. Loop1 and Loop2
 * form a constructor cycle. The settings tests open the repository on a fresh temporary folder
 * through its non-public constructor, then read config.json back as JSON to check what was written
 * or migrated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BrataTo.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrataTo.Tests.Infra;

public class CoreTests
{
    /// <summary>
    /// Log is its own type so it can be registered in the parent provider and injected by type into
    /// every Service constructor.
    /// </summary>
    public sealed class Log : List<string> { }
    public abstract class Service : IDisposable
    {
        private readonly Log _log;
        /// <summary>
        /// Each construction appends "new " plus the runtime type name, e.g. "new Bottom", and
        /// Dispose appends "dispose Bottom".
        /// </summary>
        protected Service(Log log) { _log = log; log.Add("new " + GetType().Name); }
        public void Dispose() => _log.Add("dispose " + GetType().Name);
    }
    public interface IMiddle { }
    public class Bottom : Service { public Bottom(Log log) : base(log) { } }
    /// <summary>
    /// Middle keeps the Bottom it received, so the test can check that the injected instance is the
    /// registered one.
    /// </summary>
    public class Middle : Service, IMiddle { public readonly Bottom Bottom; public Middle(Bottom bottom, Log log) : base(log) { Bottom = bottom; } }
    public class Top : Service
    {
        public readonly object[] Args;
        /// <summary>
        /// Mixes dependencies the container resolves (IMiddle, Log) with the extra values given to
        /// AddService and one optional parameter. Args records them in order, leaving out log.
        /// </summary>
        public Top(IMiddle middle, Log log, string name, int count, string optional = "dflt") : base(log) { Args = new object[] { middle, name, count, optional }; }
    }
    /// <summary>
    /// Each of these needs the other in its constructor, so no build order exists.
    /// </summary>
    public class Loop1 { public Loop1(Loop2 other) { } }
    public class Loop2 { public Loop2(Loop1 other) { } }

    [Fact]
    public void ContextBuilderBuildsInDependencyOrderAndDisposesInReverse()
    {
        var log = new Log();
        var parent = new QvsServiceProvider();
        parent.AddService(log);
        var provider = (QvsServiceProvider)new ContextBuilder(parent)
            .AddService<Top>("top", 5).AddService<IMiddle, Middle>().AddService<Bottom>().Build();

        Assert.Equal(new[] { "new Bottom", "new Middle", "new Top" }, log);
        var middle = provider.GetService<Middle>();
        // The extra values "top" and 5 fill name and count in order, and optional keeps its
        // default "dflt".
        Assert.Equal(new object[] { middle, "top", 5, "dflt" }, provider.GetRequired<Top>().Args);
        Assert.Same(provider.GetService<Bottom>(), middle.Bottom);
        // Log was registered only in the parent, so the child provider resolves it from there.
        Assert.Same(log, provider.GetService<Log>());

        log.Clear();
        // Disposing twice must still yield exactly three entries, in reverse order of
        // construction; the second call adds nothing.
        provider.Dispose();
        provider.Dispose();
        Assert.Equal(new[] { "dispose Top", "dispose Middle", "dispose Bottom" }, log);
    }

    [Fact]
    public void ContextBuilderAndProviderRefuseWhatTheyCannotResolve()
    {
        var cycle = new ContextBuilder(new QvsServiceProvider()).AddService<Loop1>().AddService<Loop2>();
        Assert.Equal("No resolution to dependency order.", Assert.Throws<InvalidOperationException>(() => cycle.Build()).Message);
        var missing = new ContextBuilder(new QvsServiceProvider()).AddService<Bottom>();
        // Bottom needs a Log that nothing registered, and the error is expected to name the
        // missing type in full.
        Assert.Contains(typeof(Log).FullName, Assert.Throws<InvalidOperationException>(() => missing.Build()).Message);
        var parent = new QvsServiceProvider();
        parent.AddService(new Log());
        // A child provider refuses to register a type its parent already holds.
        Assert.Throws<ArgumentException>(() => new QvsServiceProvider(parent).AddService(new Log()));
    }

    public sealed class Ctx : IServiceContext
    {
        /// <summary>
        /// Counts Dispose calls, so the tests can tell when, and how many times, a registry
        /// disposed the context.
        /// </summary>
        public int Disposed;
        public IServiceProvider ServiceProvider => null;
        public void Dispose() => Disposed++;
    }

    [Fact]
    public void SharedRegistryDisposesContextWithItsLastHandle()
    {
        // Contexts are keyed by a string. A key cannot be registered twice while it is live. Each
        // handle shares the same context, and only the last handle's Dispose disposes it.
        var registry = new SharedContextRegistry<Ctx>();
        var ctx = new Ctx();
        var first = registry.RegisterContext("doc1", ctx);
        Assert.Throws<ArgumentException>(() => registry.RegisterContext("doc1", new Ctx()));
        Assert.True(registry.TryGetHandle("doc1", out var second));
        Assert.Same(ctx, second.Context);
        first.Dispose();
        Assert.Equal(0, ctx.Disposed);
        second.Dispose();
        Assert.Equal(1, ctx.Disposed);
        // After the last handle goes, the key is removed, so the next line can register "doc1"
        // afresh.
        Assert.False(registry.TryGetHandle("doc1", out _));
        registry.RegisterContext("doc1", new Ctx()).Dispose();
    }

    [Fact]
    public void SingleRegistryHoldsOneContextUntilItsLastHandle()
    {
        // Holds at most one context. It does not matter which handle is disposed last; the context
        // is disposed only when no handle remains.
        var registry = new SingleContextRegistry<Ctx>();
        var ctx = new Ctx();
        var first = registry.Register(ctx);
        Assert.Throws<InvalidOperationException>(() => registry.Register(new Ctx()));
        Assert.True(registry.TryGet(out var second));
        second.Dispose();
        Assert.Equal(0, ctx.Disposed);
        first.Dispose();
        Assert.Equal(1, ctx.Disposed);
        Assert.False(registry.TryGet(out _));
        // Disposing a handle a second time is expected to throw rather than count down again.
        Assert.Throws<InvalidOperationException>(() => first.Dispose());
    }

    public sealed class InfraSettings : UserSettingsGroup
    {
        /// <summary>
        /// The repository is expected to take defaults from these attributes: 60000 and "none".
        /// </summary>
        [DefaultValue(60000)] public int TimeoutMs { get; set; }
        [DefaultValue("none")] public string Server { get; set; }
    }

    // The repository is a process-wide singleton; its private constructor gives each test its own folder.
    private static UserSettingsRepository OpenRepository(string folder) =>
        (UserSettingsRepository)Activator.CreateInstance(typeof(UserSettingsRepository),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { folder }, null);

    [Fact]
    public void UserSettingsAreSavedReloadedAndReset()
    {
        using var dir = new TempDir();
        var settings = OpenRepository(dir.Path).GetSettingGroup<InfraSettings>();
        Assert.Equal((60000, "none"), (settings.TimeoutMs, settings.Server));
        settings.TimeoutMs = 1234;
        settings.Save();
        settings.Server = "https://example.test";
        // Reload discards the unsaved Server change and keeps the saved TimeoutMs.
        settings.Reload();
        Assert.Equal((1234, "none"), (settings.TimeoutMs, settings.Server));

        var file = JObject.Parse(File.ReadAllText(dir.File("config.json")));
        // The file holds only SettingsVersion 2 and the group under its full type name. Server is
        // left out because it still equals its default.
        Assert.Equal("{\"SettingsVersion\":2,\"" + typeof(InfraSettings).FullName + "\":{\"TimeoutMs\":1234}}", file.ToString(Newtonsoft.Json.Formatting.None));

        var reopened = OpenRepository(dir.Path).GetSettingGroup<InfraSettings>();
        Assert.Equal(1234, reopened.TimeoutMs);
        // Reset brings TimeoutMs back to its attribute default.
        reopened.Reset();
        Assert.Equal(60000, reopened.TimeoutMs);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UserSettingsVersion1IsMigrated(bool withTokenGroup)
    {
        using var dir = new TempDir();
        // A version 1 file. Migration is expected to move LicenseJwt into TokenSettings, creating
        // that group if absent. It drops ConfigurationSummaries, LicensePath, AuthenticateWithAD,
        // LicenseStrategy and AccessJwt, and keeps every other key.
        var v1 = new JObject
        {
            ["SettingsVersion"] = 1,
            ["BrataTo.Common.ConfigurationSettings"] = new JObject { ["LicenseJwt"] = "jwt", ["ConfigurationSummaries"] = "[]", ["Keep"] = 1 },
            ["BrataTo.Common.SystemSettings"] = new JObject { ["LicensePath"] = "p", ["AuthenticateWithAD"] = true, ["LicenseStrategy"] = "s", ["ServerTimeoutMS"] = 5 },
        };
        if (withTokenGroup)
            v1["BrataTo.Common.TokenSettings"] = new JObject { ["AccessJwt"] = "a", ["ResetJwt"] = "r" };
        File.WriteAllText(dir.File("config.json"), v1.ToString());

        // Opening the repository is enough: migration runs on open and rewrites the file.
        OpenRepository(dir.Path);

        var file = JObject.Parse(File.ReadAllText(dir.File("config.json")));
        Assert.Equal(2, (int)file["SettingsVersion"]);
        Assert.Equal("{\"Keep\":1}", file["BrataTo.Common.ConfigurationSettings"].ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal("{\"ServerTimeoutMS\":5}", file["BrataTo.Common.SystemSettings"].ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(withTokenGroup ? "{\"ResetJwt\":\"r\",\"LicenseJwt\":\"jwt\"}" : "{\"LicenseJwt\":\"jwt\"}",
            file["BrataTo.Common.TokenSettings"].ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void UserSettingsFromANewerVersionAreRefusedAndKept()
    {
        using var dir = new TempDir();
        File.WriteAllText(dir.File("config.json"), "{\"SettingsVersion\":3}");
        // Invoking a constructor through reflection wraps its exception in
        // TargetInvocationException. The inner InvalidOperationException is the refusal, and the
        // file must stay byte for byte as written.
        var ex = Assert.Throws<TargetInvocationException>(() => OpenRepository(dir.Path));
        Assert.IsType<InvalidOperationException>(ex.InnerException);
        Assert.Equal("{\"SettingsVersion\":3}", File.ReadAllText(dir.File("config.json")));
    }
}
