using System;
using Android.Host;
using ExampleApp;
using SolmeTix.Extended.Android;

namespace ExtendedAndroidTests;

/// <summary>
/// Each test starts on a fresh device; the library's static list of alive activities is emptied
/// with it.
/// </summary>
public abstract class DeviceTest : IDisposable
{
    protected DeviceTest() => Dispose();

    public void Dispose()
    {
        Device.Reset();
        BindableApplication.AliveActivities.Clear();
    }

    protected static ExampleApplication StartApp(Type mainActivity = null)
    {
        var app = new ExampleApplication();
        Device.Start(app, mainActivity ?? typeof(MainActivity));
        return app;
    }
}
