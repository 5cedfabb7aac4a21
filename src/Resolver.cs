/*
 * Pairs a styleable attribute array and an int key with a handler that applies attribute values
 * from a TypedArray to a view. Resolver<T> narrows the view type.
 */
namespace SolmeTix.Extended.Android
{
	using global::Android.Content;
	using global::Android.Content.Res;
	using global::Android.Views;
	using System;

	public abstract class Resolver
	{
		public readonly int[] Styleable;
		public readonly int Key;

		public Resolver(int[] styleable, int key)
		{
			Styleable = styleable;
			Key = key;
		}

		public abstract void Resolve(View view, Context context, TypedArray typedArray);
    }

	public class Resolver<T> : Resolver where T : View
	{
		private readonly Action<T, Context, TypedArray> _handler;

		public Resolver(int[] styleable, int key, Action<T, Context, TypedArray> handler) : base(styleable, key)
		{
			_handler = handler;
		}

		public override void Resolve(View view, Context context, TypedArray typedArray)
		{
			// Views that are not T are skipped silently instead of throwing, so one resolver can
			// be offered every view.
			if (view is not T tView)
			{
				return;
			}

            _handler(tView, context, typedArray);
		}
	}
}
