/*
 * Keeps a ViewPager in step with a ListFrame of page view models: each data-source item becomes
 * one bindable fragment page, and the current page and the frame's SelectedItemsIndexes follow
 * each other both ways. Bind creates the adapter before syncing the selection, so CurrentItem is
 * set only once pages exist.
 */
using System.Linq;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using SolmeTix.Extended.Core;
using SolmeTix.Presentation.Bindings.List;
using Java.Lang;
using Android.Views;
using Object = Java.Lang.Object;

namespace SolmeTix.Extended.Android
{
	public class ListFrameWithViewPagerBinder :
		BindingController<global::AndroidX.ViewPager.Widget.ViewPager, ListFrame<ExtendedPageVM>>
	{
		private ViewPagerFrameAdapter _adapter;

		protected override void Bind()
		{
			SubscribeOnDataSourceChanged(Frame, OnDataSourceChanged);
			SubscribeOnPropertyChanged(Frame, nameof(Frame.SelectedItemsIndexes), OnSelectedItemIndexesChanged);

			OnDataSourceChanged();
			View.PageSelected += OnPageSelected;
			OnSelectedItemIndexesChanged();
		}

		private void OnDataSourceChanged()
		{
			// The first call reuses an adapter the frame exposes through As, if it is a
			// ViewPagerFrameAdapter, or builds one with the support fragment manager of the
			// pager's context, which must be a FragmentActivity; later calls rebuild the fragments
			// in place.
			if (_adapter == null)
			{
				View.Adapter =
					_adapter =
						Frame.As<IViewPagerFrameAdapter>() as ViewPagerFrameAdapter ??
						new ViewPagerFrameAdapter(View, Frame,
							(View.Context as FragmentActivity).SupportFragmentManager);
			}
			else
			{
				_adapter.RebuildFragments();
			}

			// Because GetItemPosition returns PositionNone, this notification makes the pager drop
			// and re-request every page.
			_adapter.NotifyDataSetChanged();
		}

		private void OnPageSelected(object sender, global::AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs e)
		{
			var index = e.Position;

			if (index < 0)
			{
				Frame.SelectedItemsIndexes = new int[0];
				return;
			}

			Frame.SelectedItemsIndexes = new[] {index};
		}

		private void OnSelectedItemIndexesChanged()
		{
			// FirstOrDefault yields 0 for an empty selection, so clearing the selection with 3
			// items moves the pager to page 0.
			var index = Frame.SelectedItemsIndexes.FirstOrDefault();

			if (index >= 0 && index < Frame.DataSource.Count)
			{
				// Detaching the handler while setting CurrentItem stops the programmatic page
				// change from writing SelectedItemsIndexes back.
				View.PageSelected -= OnPageSelected;
				View.CurrentItem = index;
				View.PageSelected += OnPageSelected;
			}
		}

		protected override void Unbind()
		{
			View.PageSelected -= OnPageSelected;
			_adapter.Unbind();
			base.Unbind();
		}

		public class ViewPagerFrameAdapter : FragmentStatePagerAdapter, IViewPagerFrameAdapter
		{
			protected readonly global::AndroidX.ViewPager.Widget.ViewPager View;
			protected readonly ListFrame<ExtendedPageVM> Frame;
			private BindableFragment[] _fragments;

			public ViewPagerFrameAdapter(global::AndroidX.ViewPager.Widget.ViewPager view,
				ListFrame<ExtendedPageVM> frame, FragmentManager fm) : base(fm)
			{
				View = view;
				Frame = frame;
				RebuildFragments();
			}

			protected ViewPagerFrameAdapter(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer)
				: base(javaReference, transfer)
			{
			}

			public void RebuildFragments()
			{
				Unbind();
				_fragments = new BindableFragment[Frame.DataSource.Count];

				for (var i = 0; i < _fragments.Length; i++)
				{
					var fragment = AndroidPageHelper.InstantiatePageFragment(Frame.DataSource[i]);
					// Unbinding of these view models is done by the adapter's Unbind, which
					// RebuildFragments calls before replacing the array.
					fragment.DoesNotNeedUnbind = true;
					_fragments[i] = fragment;
				}
			}

			/// <summary>
			/// Count reflects the fragments built at the last rebuild, not the live DataSource.
			/// </summary>
			public override int Count => _fragments.Length;

			// The fragments are rebuilt when the data source changes, so none of the pager's pages
			// keeps its position.
			public override int GetItemPosition(Object @object) => PositionNone;

			public override AndroidX.Fragment.App.Fragment GetItem(int position)
			{
				return _fragments[position];
			}

			public override ICharSequence GetPageTitleFormatted(int position)
			{
				var title = Frame.DataSource[position].Title;
				return title == null ? null : new String(title.Text);
			}

			public void Unbind()
			{
				if (_fragments == null)
					return;

				for (var i = 0; i < _fragments.Length; i++)
				{
					_fragments[i].UnBindVM();
				}
			}
		}
	}
}
