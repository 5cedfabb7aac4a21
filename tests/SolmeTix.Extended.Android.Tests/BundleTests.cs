/*
 * Checks that values written through the page-argument bundle API come back unchanged, whether the
 * store behind it is an Android Intent's extras or a plain Bundle; each theory runs once for each
 * store. The private round-trip helper writes with a callback, then returns a reader over the same
 * store plus its raw keys. Tests can therefore assert both the stored key layout and what readers
 * return. Covered are every scalar and array type, enums, JSON objects, defaults for missing keys,
 * the prefix push and pop rules, and blank JSON strings.
 */
using System;
using System.Linq;
using System.Text.Json;
using Android.Content;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;
using Xunit;

namespace ExtendedAndroidTests;

public class BundleTests
{
    /// <summary>
    /// Blue is 7, not its position 1, so reading the enum back as an Int32 shows that the
    /// underlying value is what gets stored.
    /// </summary>
    public enum Shade { Red, Blue = 7 }

    /// <summary>
    /// These are public fields, not properties; the test needs their values to survive the JSON
    /// round trip.
    /// </summary>
    public class Spot { public int X; public string Name; }

    // Written as a navigation manager writes arguments (into an intent, or a fragment's Bundle),
    // read back as BindableActivity / BindableFragment read them; the raw keys of the store too.
    private static IPageVMBundle RoundTrip(bool intent, Action<IPageVMBundle> write, out string[] keys)
    {
        if (intent)
        {
            var i = new Intent();
            BundleHelper.SetupIntent(i, write);
            // An intent with nothing written may have no extras, and the keys are then empty.
            keys = i.Extras?.KeySet().ToArray() ?? [];
            return IntentHelper.Wrap(i);
        }
        var bundle = BundleHelper.CreateAndroidBundle(write);
        keys = bundle.KeySet().ToArray();
        return new AndroidPageVMBundle(bundle);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void EveryTypeRoundTripsUnderNestedPrefixes(bool intent)
    {
        var read = RoundTrip(intent, b =>
        {
            b.PushPrefix("a");
            b.PushPrefix("b");
            b.Set("bool", true); b.Set("byte", (byte)200); b.Set("double", 1.5); b.Set("float", 2.5f);
            b.Set("int", -3); b.Set("long", 1L << 40); b.Set("string", "s");
            b.Set("bools", new[] { true }); b.Set("bytes", new byte[] { 250 }); b.Set("doubles", new[] { 0.5 });
            b.Set("floats", new[] { 4f }); b.Set("ints", new[] { 5 }); b.Set("longs", new[] { 6L }); b.Set("strings", new[] { "t" });
            b.Set("shade", Shade.Blue); b.SetEnum("shade2", Shade.Blue);
            b.Set("spot", new Spot { X = 3, Name = "p" });
            b.PopPrefix();
            b.PopPrefix();
        }, out var keys);

        // Prefixes are joined with no separator, and a colon marks the key: pushing a, then b,
        // then setting byte gives ab:byte.
        Assert.Contains("ab:byte", keys);
        // A reader must push the same prefixes to see the keys.
        read.PushPrefix("a");
        read.PushPrefix("b");
        Assert.True(read.GetBool("bool"));
        Assert.Equal(200, read.GetByte("byte"));
        Assert.Equal(1.5, read.GetDouble("double"));
        Assert.Equal(2.5f, read.GetFloat("float"));
        Assert.Equal(-3, read.GetInt32("int"));
        Assert.Equal(1L << 40, read.GetInt64("long"));
        Assert.Equal("s", read.GetString("string"));
        Assert.Equal(new[] { true }, read.GetBoolArray("bools"));
        Assert.Equal(new byte[] { 250 }, read.GetByteArray("bytes"));
        Assert.Equal(new[] { 0.5 }, read.GetDoubleArray("doubles"));
        Assert.Equal(new[] { 4f }, read.GetFloatArray("floats"));
        Assert.Equal(new[] { 5 }, read.GetInt32Array("ints"));
        Assert.Equal(new[] { 6L }, read.GetInt64Array("longs"));
        Assert.Equal(new[] { "t" }, read.GetStringArray("strings"));
        // Set on an enum stores its numeric value, so shade reads back as 7 as well as Blue;
        // SetEnum gives the same enum back.
        Assert.Equal(7, read.GetInt32("shade"));
        Assert.Equal(Shade.Blue, read.GetEnum<Shade>("shade"));
        Assert.Equal(Shade.Blue, read.GetEnum<Shade>("shade2"));
        var spot = read.GetAsJson<Spot>("spot");
        Assert.Equal((3, "p"), (spot.X, spot.Name));
        Assert.Equal("p", ((Spot)read.GetAsJson("spot", typeof(Spot))).Name);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void MissingKeysGiveTheDefaults(bool intent)
    {
        var read = RoundTrip(intent, b => b.SetInt32("x", 1), out _);
        var ints = new[] { 9 };

        Assert.True(read.ContainsKey("x"));
        Assert.False(read.ContainsKey("y"));
        Assert.True(read.GetBool("y", true));
        Assert.Equal(201, read.GetByte("y", 201));
        Assert.Equal(8.5, read.GetDouble("y", 8.5));
        Assert.Equal(4L, read.GetInt64("y", 4));
        Assert.Equal("d", read.GetString("y", "d"));
        // A default passed for a missing array is handed back as the same instance; with no
        // default, the result is null.
        Assert.Same(ints, read.GetInt32Array("y", ints));
        Assert.Null(read.GetBoolArray("y"));
        Assert.Equal(Shade.Blue, read.GetEnum("y", Shade.Blue));
        Assert.Null(read.GetAsJson<Spot>("y"));
        Assert.Null(read.GetAsJson("y", typeof(Spot)));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void BlankPrefixesKeepPushAndPopInStep(bool intent)
    {
        // The writer is captured so that one extra pop can be tried after writing has ended.
        IPageVMBundle bundle = null;
        RoundTrip(intent, b =>
        {
            bundle = b;
            // The blank and null prefixes add nothing to keys but still take a slot on the stack.
            // So x lands under ab, and two pops drop null and b. A third pop drops the space, so y
            // and z both get a:, and the fourth pop leaves w bare.
            b.PushPrefix("a"); b.PushPrefix(" "); b.PushPrefix("b"); b.PushPrefix(null);
            b.SetInt32("x", 1);
            b.PopPrefix(); b.PopPrefix();
            b.SetInt32("y", 2);
            b.PopPrefix();
            b.SetInt32("z", 3);
            b.PopPrefix();
            b.SetInt32("w", 4);
        }, out var keys);

        Assert.Equal(new[] { "a:y", "a:z", "ab:x", "w" }, keys.Order());
        // With the stack now empty, a fifth pop throws.
        Assert.Throws<InvalidOperationException>(bundle.PopPrefix);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void BlankJsonGivesTheDefaultButWhitespaceReachesTheUntypedDeserializer(bool intent)
    {
        var read = RoundTrip(intent, b => { b.SetString("empty", ""); b.SetString("space", " "); }, out _);
        var fallback = new Spot();

        // The typed overload treats empty and whitespace alike as missing. The untyped one returns
        // null only for the empty string; it passes a space to the deserializer, which throws.
        Assert.Same(fallback, read.GetAsJson("empty", fallback));
        Assert.Same(fallback, read.GetAsJson("space", fallback));
        Assert.Null(read.GetAsJson("empty", typeof(Spot)));
        Assert.Throws<JsonException>(() => read.GetAsJson("space", typeof(Spot)));
    }

    [Fact]
    public void HelpersGiveNoBundleWithoutAnAction()
    {
        // Without a write action, no bundle is made at all.
        Assert.Null(BundleHelper.CreateBundle(null));
        Assert.Null(BundleHelper.CreateAndroidBundle(null));
        Assert.Equal("v", BundleHelper.CreateBundle(b => b.SetString("k", "v")).GetString("k"));
    }
}
