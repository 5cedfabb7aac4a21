// Stand-in for Android's android.content, android.content.pm and android.os (.NET bindings
// Android.Content, Android.Content.PM, Android.OS): Context and ContextWrapper, the device's base
// context (ContextImpl), Intent with typed extras, Bundle, broadcasts by action, the package manager
// and Build.VERSION. Activities are started by the stand-in device (Android.Host.Device).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using JObject = Java.Lang.Object;

namespace Android.Content
{
    [Register("android.content.Context")]
    public abstract class Context : JObject
    {
        public const string InputMethodService = "input_method", LayoutInflaterService = "layout_inflater";
        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract Resources Resources { get; }
        public abstract string PackageName { get; }
        public abstract PackageManager PackageManager { get; }
        public abstract JObject GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
        public abstract void StartActivities(Intent[] intents, Bundle options);

        /// <summary>
        /// Only the input method and layout inflater classes map to a service here and any other
        /// class gives null, where Android resolves other system service classes too.
        /// </summary>
        public JObject GetSystemService(Java.Lang.Class serviceClass) =>
            serviceClass?.Type == typeof(Views.InputMethods.InputMethodManager) ? GetSystemService(InputMethodService)
            : serviceClass?.Type == typeof(LayoutInflater) ? GetSystemService(LayoutInflaterService) : null;
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Device.RegisterReceiver(this, receiver, filter);
        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.UnregisterReceiver(receiver);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => Resources.ObtainAttributes(set, attrs);
    }

    [Register("android.content.ContextWrapper")]
    public class ContextWrapper : Context
    {
        Context _base;
        public ContextWrapper(Context @base) { _base = @base; }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context BaseContext => _base;
        protected virtual void AttachBaseContext(Context @base) => _base = _base == null ? @base : throw new Java.Lang.IllegalStateException("Base context already set");
        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Resources Resources => _base?.Resources;
        public override string PackageName => _base?.PackageName;
        public override PackageManager PackageManager => _base?.PackageManager;
        public override JObject GetSystemService(string name) => _base?.GetSystemService(name);
        public override void StartActivity(Intent intent) => _base.StartActivity(intent);
        public override void StartActivities(Intent[] intents, Bundle options) => _base.StartActivities(intents, options);
    }

    // The device's base context, the one the application (and through it every activity) wraps.
    internal sealed class ContextImpl : Context
    {
        LayoutInflater _inflater;
        readonly PackageManagerImpl _pm = new();
        internal Context Outer;
        public override Resources Resources => Resources.Shared;
        public override string PackageName => Device.PackageName;
        public override PackageManager PackageManager => _pm;
        /// <summary>
        /// Only these two names give a service here; Android's base context also serves other
        /// system services, such as the window or clipboard service.
        /// </summary>
        public override JObject GetSystemService(string name) => name switch
        {
            InputMethodService => Device.InputMethodManager,
            LayoutInflaterService => _inflater ??= new PhoneLayoutInflater(Outer ?? this),
            _ => null,
        };
        public override void StartActivity(Intent intent) => Device.StartActivity(null, intent, -1);
        public override void StartActivities(Intent[] intents, Bundle options) => Device.StartActivities(null, intents);
    }

    [Register("android.content.ComponentName")]
    public sealed class ComponentName : JObject
    {
        /// <summary>
        /// Only the class is kept and the package context is ignored, while Android's ComponentName
        /// stores the package name taken from it alongside the class name.
        /// </summary>
        public ComponentName(Context pkg, Type cls) { Type = cls; }
        internal Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags { ClearTask = 0x8000, NoAnimation = 0x10000, ClearTop = 0x4000000, NewTask = 0x10000000, NoHistory = 0x40000000 }
    public enum TrimMemory { RunningLow = 10, UiHidden = 20 }

    [Register("android.content.Intent")]
    public class Intent : JObject
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionScreenOff = "android.intent.action.SCREEN_OFF";
        Bundle _extras;
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o) { Action = o.Action; Component = o.Component; Flags = o.Flags; _extras = o._extras == null ? null : new Bundle(o._extras); }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        // A copy of the extras; null while none was put.
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        Intent Put(string name, object value) { (_extras ??= new Bundle()).Set(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, bool[] value) => Put(name, value);
        public Intent PutExtra(string name, sbyte value) => Put(name, value);
        public Intent PutExtra(string name, byte[] value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, double[] value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);
        public Intent PutExtra(string name, float value) => Put(name, value);
        public Intent PutExtra(string name, float[] value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, long[] value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);

        T Get<T>(string name, T def) => _extras == null ? def : _extras.Get(name, def);
        public string GetStringExtra(string name) => Get<string>(name, null);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public bool[] GetBooleanArrayExtra(string name) => Get<bool[]>(name, null);
        public sbyte GetByteExtra(string name, sbyte defaultValue) => Get(name, defaultValue);
        public byte[] GetByteArrayExtra(string name) => Get<byte[]>(name, null);
        public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
        public double[] GetDoubleArrayExtra(string name) => Get<double[]>(name, null);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public int[] GetIntArrayExtra(string name) => Get<int[]>(name, null);
        public float GetFloatExtra(string name, float defaultValue) => Get(name, defaultValue);
        public float[] GetFloatArrayExtra(string name) => Get<float[]>(name, null);
        public long GetLongExtra(string name, long defaultValue) => Get(name, defaultValue);
        public long[] GetLongArrayExtra(string name) => Get<long[]>(name, null);
        public string[] GetStringArrayExtra(string name) => Get<string[]>(name, null);
    }

    [Register("android.content.IntentFilter")]
    public class IntentFilter : JObject
    {
        readonly HashSet<string> _actions = new();
        public IntentFilter() { }
        public void AddAction(string action) => _actions.Add(action);
        public bool HasAction(string action) => _actions.Contains(action);
    }

    [Register("android.content.BroadcastReceiver")]
    public abstract class BroadcastReceiver : JObject
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface { }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityNotFoundException : AndroidRuntimeException { public ActivityNotFoundException(string m) : base(m) { } }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }

    [Register("android.content.pm.PackageManager")]
    public abstract class PackageManager : JObject
    {
        public abstract Intent GetLaunchIntentForPackage(string packageName);
    }

    // The launcher intent of the app: its main activity (Device.Start) in a new task.
    internal sealed class PackageManagerImpl : PackageManager
    {
        public override Intent GetLaunchIntentForPackage(string packageName) => Device.MainActivityType == null || packageName != Device.PackageName ? null
            : new Intent(Android.App.Application.Context, Device.MainActivityType) { Action = Intent.ActionMain }.AddFlags(ActivityFlags.NewTask);
    }
}

namespace Android.OS
{
    public interface IBinder { }
    public enum BuildVersionCodes { P = 28, UpsideDownCake = 34 }

    public static class Build
    {
        /// <summary>
        /// Fixed at API level 34 here; on Android it is the running device's API level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake; }
    }

    [Register("android.os.PersistableBundle")]
    public sealed class PersistableBundle : JObject { }

    // Typed storage; a getter gives the default when the key is missing or holds another type.
    [Register("android.os.Bundle")]
    public sealed class Bundle : JObject
    {
        readonly Dictionary<string, object> _map = new();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) foreach (var kv in b._map) _map[kv.Key] = kv.Value; }

        /// <summary>
        /// Returns a copy of the keys, so later puts do not show in it; Android returns a live view
        /// of the bundle's key set.
        /// </summary>
        public ICollection<string> KeySet() => _map.Keys.ToList();
        public bool ContainsKey(string key) => key != null && _map.ContainsKey(key);
        /// <summary>
        /// A null key is stored under the empty string, and the getters and ContainsKey treat a
        /// null key as missing; Android's Bundle keeps null as a key of its own.
        /// </summary>
        internal void Set(string key, object value) => _map[key ?? ""] = value;
        internal T Get<T>(string key, T def) => key != null && _map.TryGetValue(key, out var v) && v is T t ? t : def;

        public string GetString(string key) => Get<string>(key, null);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public bool[] GetBooleanArray(string key) => Get<bool[]>(key, null);
        public sbyte GetByte(string key) => Get<sbyte>(key, 0);
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public double GetDouble(string key) => Get(key, 0d);
        public double[] GetDoubleArray(string key) => Get<double[]>(key, null);
        public float GetFloat(string key) => Get(key, 0f);
        public float[] GetFloatArray(string key) => Get<float[]>(key, null);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public int[] GetIntArray(string key) => Get<int[]>(key, null);
        public long GetLong(string key) => Get(key, 0L);
        public long[] GetLongArray(string key) => Get<long[]>(key, null);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);

        public void PutString(string key, string value) => Set(key, value);
        public void PutBoolean(string key, bool value) => Set(key, value);
        public void PutBooleanArray(string key, bool[] value) => Set(key, value);
        public void PutByte(string key, sbyte value) => Set(key, value);
        public void PutByteArray(string key, byte[] value) => Set(key, value);
        public void PutDouble(string key, double value) => Set(key, value);
        public void PutDoubleArray(string key, double[] value) => Set(key, value);
        public void PutFloat(string key, float value) => Set(key, value);
        public void PutFloatArray(string key, float[] value) => Set(key, value);
        public void PutInt(string key, int value) => Set(key, value);
        public void PutIntArray(string key, int[] value) => Set(key, value);
        public void PutLong(string key, long value) => Set(key, value);
        public void PutLongArray(string key, long[] value) => Set(key, value);
        public void PutStringArray(string key, string[] value) => Set(key, value);
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.RuntimeException { public AndroidRuntimeException(string m) : base(m) { } }
    public sealed class SuperNotCalledException : AndroidRuntimeException { public SuperNotCalledException(string m) : base(m) { } }
}
