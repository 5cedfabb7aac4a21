/*
 * Adapts an Android Bundle to IPageVMBundle so view-model state can be saved and restored through
 * typed get and set calls. Every key passes through BuildKey, which prepends the prefix built by
 * PushPrefix and PopPrefix, so nested objects can share one Bundle without key clashes. Most
 * getters return the supplied default when the scoped key is absent. Types the Bundle cannot hold
 * directly are stored as JSON strings through SolmeTixJson, and Set<VALUE> chooses the storage
 * method from its static type argument.
 */
namespace SolmeTix.Extended.Android
{
    using global::Android.OS;
    using SolmeTix;
    using System;
    using System.Text;
    using System.Text.Json;
    using System.Runtime.CompilerServices;
    using SolmeTix.Extended.Core;
    using SolmeTix.Serialization;
    using System.Collections.Generic;

	public class AndroidPageVMBundle : IPageVMBundle
    {
		private readonly Bundle _bundle;
		/// <summary>
		/// _prefixBuilder holds the concatenation of all pushed non-blank prefixes. _prefixesStack
		/// records every pushed value, blank ones included, so each pop strips exactly what its
		/// push added.
		/// </summary>
		private readonly StringBuilder _prefixBuilder = new StringBuilder();
        private readonly Stack<string> _prefixesStack = new Stack<string>();

		public string FullPrefix { get; private set; }

		public AndroidPageVMBundle(Bundle bundle)
		{
			_bundle = bundle;
		}

		#region Private Methods

        /// <summary>
        /// Example: after PushPrefix("Order") and PushPrefix("Item"), FullPrefix is "OrderItem" and
        /// key "Id" becomes "OrderItem:Id". With no prefix the key is used unchanged, and a null
        /// key stays null.
        /// </summary>
        private string BuildKey(string key) => key == null ? null : FullPrefix.IsNullOrEmpty() ? key : $"{FullPrefix}:{key}";

		#endregion

		#region Public Methods

		public void PushPrefix(string prefix)
		{
			// Blank prefixes leave FullPrefix untouched but are still pushed, which keeps pushes
			// and pops paired one-to-one.
			if (!prefix.IsNullOrWhiteSpace())
			{
				_prefixBuilder.Append(prefix);
				FullPrefix = _prefixBuilder.ToString();
			}
            _prefixesStack.Push(prefix);
		}

		public void PopPrefix()
		{
			// Calls must mirror PushPrefix in reverse order. Popping with nothing pushed makes
			// Stack.Pop throw InvalidOperationException.
			var prefix = _prefixesStack.Pop();
            if (!prefix.IsNullOrWhiteSpace())
            {
                // Removes the popped prefix from the end of the builder, which relies on it being
                // the last one appended.
                _prefixBuilder.Remove(_prefixBuilder.Length - prefix.Length, prefix.Length);

                FullPrefix = _prefixBuilder.ToString();
            }
        }

		public bool ContainsKey(string key) => _bundle.ContainsKey(BuildKey(key));

        public T GetAsJson<T>(string key, T defaultValue = default)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}

			var jsonVal = _bundle.GetString(key);
            // A stored null or whitespace string is treated like a missing key and is not passed
            // to the deserializer.
            if (string.IsNullOrWhiteSpace(jsonVal))
            {
                return defaultValue;
            }

			return SolmeTixJson.Deserialize<T>(jsonVal);
        }

		public byte GetByte(string key, byte defaultValue = 0)
		{
			key = BuildKey(key);
            if (!_bundle.ContainsKey(key))
            {
                return defaultValue;
            }
            // Bundle stores bytes as sbyte. SetByte casts 200 to -56, and this cast turns -56 back
            // into 200, so the full 0 to 255 range round-trips.
            return (byte)_bundle.GetByte(key);
        }

		public byte[] GetByteArray(string key, byte[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetByteArray(key);
		}

		public double GetDouble(string key, double defaultValue = 0)
        {
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetDouble(key);
        }

		public double[] GetDoubleArray(string key, double[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetDoubleArray(key);
		}

		public float GetFloat(string key, float defaultValue = 0)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetFloat(key);
		}

		public float[] GetFloatArray(string key, float[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetFloatArray(key);
		}

		public int GetInt32(string key, int defaultValue = 0)
        {
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetInt(key);
        }

		public int[] GetInt32Array(string key, int[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetIntArray(key);
		}

		public long GetInt64(string key, long defaultValue = 0)
        {
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetLong(key);
        }

		public long[] GetInt64Array(string key, long[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetLongArray(key);
		}

		public string GetString(string key, string defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetString(key);
		}

		public string[] GetStringArray(string key, string[] defaultValue = null)
		{
			key = BuildKey(key);
			if (!_bundle.ContainsKey(key))
			{
				return defaultValue;
			}
			return _bundle.GetStringArray(key);
		}

		/// <summary>
		/// The value is stored as a plain string entry, so GetString on the same key returns the
		/// raw JSON.
		/// </summary>
		public void SetAsJson(string key, object value) => _bundle.PutString(BuildKey(key), SolmeTixJson.Serialize(value));

		public void SetByte(string key, byte value) => _bundle.PutByte(BuildKey(key), (sbyte)value);

		public void SetByteArray(string key, byte[] value) => _bundle.PutByteArray(BuildKey(key), value);

		public void SetDouble(string key, double value) => _bundle.PutDouble(BuildKey(key), value);

		public void SetDoubleArray(string key, double[] value) => _bundle.PutDoubleArray(BuildKey(key), value);

		public void SetFloat(string key, float value) => _bundle.PutFloat(BuildKey(key), value);

		public void SetFloatArray(string key, float[] value) => _bundle.PutFloatArray(BuildKey(key), value);

		public void SetInt32(string key, int value) => _bundle.PutInt(BuildKey(key), value);

		public void SetInt32Array(string key, int[] value) => _bundle.PutIntArray(BuildKey(key), value);

		public void SetInt64(string key, long value) => _bundle.PutLong(BuildKey(key), value);

		public void SetInt64Array(string key, long[] value) => _bundle.PutLongArray(BuildKey(key), value);

		public void SetString(string key, string value) => _bundle.PutString(BuildKey(key), value);

		public void SetStringArray(string key, string[] value) => _bundle.PutStringArray(BuildKey(key), value);

		public void SetBool(string key, bool value) => _bundle.PutBoolean(BuildKey(key), value);

        /// <summary>
        /// The boolean and enum accessors skip the ContainsKey check and use the Bundle's own
        /// default-value overloads instead. GetBoolArray takes no default.
        /// </summary>
        public bool GetBool(string key, bool defaultValue = false) => _bundle.GetBoolean(BuildKey(key), defaultValue);

        public void SetBoolArray(string key, bool[] value) => _bundle.PutBooleanArray(BuildKey(key), value);

        public bool[] GetBoolArray(string key) => _bundle.GetBooleanArray(BuildKey(key));

        /// <summary>
        /// Enums are stored as their int value, the same form Set&lt;VALUE&gt; writes for enum
        /// types, so GetEnum can read what either setter stored.
        /// </summary>
        public T GetEnum<T>(string key, T defaultValue = default) where T : struct => (T)(object)_bundle.GetInt(BuildKey(key), (int)(object)defaultValue);

        public void SetEnum<T>(string key, T value) where T : struct => _bundle.PutInt(BuildKey(key), (int)(object)value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Set<VALUE>(string key, VALUE value)
        {
            // The checks use the static type argument, not the runtime type of value, so a value
            // passed as object or as an interface matches none of them. Any unmatched type,
            // including lists and custom classes, falls through to SetAsJson and must be read back
            // with GetAsJson.
            var type = typeof(VALUE);
            if(type.IsEnum)
            {
                SetInt32(key, Cast<int>(value));
                return;
            }

            if(type == typeof(bool))
			{
				SetBool(key, Cast<bool>(value));
                return;
            }

			if (type == typeof(bool[]))
			{
				SetBoolArray(key, Cast<bool[]>(value));
				return;
			}

			if (type == typeof(byte))
			{
				SetByte(key, Cast<byte>(value));
				return;
			}

			if (type == typeof(byte[]))
			{
				SetByteArray(key, Cast<byte[]>(value));
				return;
			}

			if (type == typeof(double))
			{
				SetDouble(key, Cast<double>(value));
				return;
			}

			if (type == typeof(double[]))
			{
				SetDoubleArray(key, Cast<double[]>(value));
				return;
			}

			if (type == typeof(float))
			{
				SetFloat(key, Cast<float>(value));
				return;
			}

			if (type == typeof(float[]))
			{
				SetFloatArray(key, Cast<float[]>(value));
				return;
			}

			if (type == typeof(long))
			{
				SetInt64(key, Cast<long>(value));
				return;
			}

			if (type == typeof(long[]))
			{
				SetInt64Array(key, Cast<long[]>(value));
				return;
			}

			if (type == typeof(string))
			{
				SetString(key, Cast<string>(value));
				return;
			}

			if (type == typeof(string[]))
			{
				SetStringArray(key, Cast<string[]>(value));
				return;
			}

			if (type == typeof(int))
			{
				SetInt32(key, Cast<int>(value));
				return;
			}

			if (type == typeof(int[]))
			{
				SetInt32Array(key, Cast<int[]>(value));
				return;
			}

			// Default
			SetAsJson(key, value);
		}

		/// <summary>
		/// Boxing to object and casting back converts a VALUE-typed argument to the concrete type
		/// chosen in Set. A mismatched type throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private T Cast<T>(object value)
		{
			return (T)value;
		}

		public object GetAsJson(string key, System.Type type)
		{
			key = BuildKey(key);
            if (!_bundle.ContainsKey(key))
            {
                return null;
            }

			var jsonVal = _bundle.GetString(key);
			// This overload has no default parameter, so it returns null for a missing or empty
			// value.
			if (jsonVal.IsNullOrEmpty())
			{
				return null;
			}

			return SolmeTixJson.Deserialize(jsonVal, type);
		}

		#endregion
	}
}
