/*
 * Adapts Android platform objects to the binding layer: an Intent wrapper exposing extras as a
 * prefixed key/value bundle, a context wrapper that hands out one ExtendedLayoutInflater, a holder
 * of optional layout ids, a menu inflater that re-reads menu XML for binding attributes, and a
 * list adapter that creates and binds table, section and cell views. In the bundle, every key
 * passes through BuildKey, so the prefix stack kept by PushPrefix and PopPrefix scopes all reads
 * and writes made between a push and its pop. The adapter inflates header and footer once in its
 * constructor. For section views it either binds a category model through FrameBinder or fills a
 * RawBindingContext that is cached on the view's linker and reused on later binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolmeTix.Android;
using _Microsoft.Android.Resource.Designer;
using Object = Java.Lang.Object;

namespace SolmeTix.Extended.Android
{
    public static class IntentHelper
    {
        /// <summary>
        /// Each call returns a new wrapper over the same Intent, so extras are shared but prefix
        /// state belongs to that wrapper only.
        /// </summary>
        public static Core.IPageVMBundle Wrap(Intent intent)
        {
            return new IntentPageVMBundle(intent);
        }

        /// <summary>
        /// Getters hand defaultValue back when the extra is absent, and every accessor routes its
        /// key through BuildKey so the current prefix applies uniformly to reads and writes.
        /// </summary>
        class IntentPageVMBundle : Core.IPageVMBundle
        {
            readonly Intent _intent;
            /// <summary>
            /// Starts unset and is recomputed from the builder after each push or pop that changes
            /// it; BuildKey adds no prefix while it is null or empty.
            /// </summary>
            public string FullPrefix { get; private set; }
            /// <summary>
            /// Holds the non-blank pushed prefixes joined in push order with no separator, e.g.
            /// pushing "Order" then "Line" gives "OrderLine".
            /// </summary>
            readonly System.Text.StringBuilder _prefixBuilder = new System.Text.StringBuilder();

            /// <summary>
            /// Records every pushed prefix, blank ones included, so each PopPrefix undoes exactly
            /// one PushPrefix; blank entries pop without touching the builder.
            /// </summary>
            readonly System.Collections.Generic.Stack<string> _prefixesStack = new System.Collections.Generic.Stack<string>();
            
            public IntentPageVMBundle(Intent intent)
            {
                _intent = intent;
            }

            /// <summary>
            /// A null key stays null, an unprefixed key passes through, otherwise the prefix and
            /// key are joined with a colon: with "Order" and "Line" pushed, key "Id" becomes
            /// "OrderLine:Id".
            /// </summary>
            string BuildKey(string key)
            {
                if (key == null) 
                {
                    return null;
                }
                
                if (FullPrefix.IsNullOrEmpty())
                {
                    return key;
                }
                
                return FullPrefix + ":" + key;
            }
            
            /// <summary>
            /// Blank prefixes are still pushed onto the stack but leave the builder and FullPrefix
            /// unchanged.
            /// </summary>
            public void PushPrefix(string prefix)
            {
                if (!prefix.IsNullOrWhiteSpace())
                {
                    _prefixBuilder.Append(prefix);
                    FullPrefix = _prefixBuilder.ToString();
                }
                
                _prefixesStack.Push(prefix);
            }

            /// <summary>
            /// Trims the popped prefix's length off the end of the builder, which is correct only
            /// because prefixes are appended and removed in LIFO order; popping with nothing pushed
            /// throws from Stack.Pop.
            /// </summary>
            public void PopPrefix()
            {
                var current = _prefixesStack.Pop();
                if (!current.IsNullOrWhiteSpace())
                {
                    _prefixBuilder.Remove(_prefixBuilder.Length - current.Length, current.Length);
                    FullPrefix = _prefixBuilder.ToString();
                }
            }

            public bool ContainsKey(string key)
            {
                // Returns false when the Intent carries no extras bundle at all, before any key
                // lookup.
                return _intent.Extras != null && _intent.Extras.ContainsKey(BuildKey(key));
            }

            public T GetAsJson<T>(string key, T defaultValue = default(T))
            {
                // ContainsKey prefixes the key itself, so the key is prefixed for the read only
                // after this check, exactly once.
                if (!ContainsKey(key)) return defaultValue;

                key = BuildKey(key);
                var json = _intent.GetStringExtra(key);
                // A missing or blank string yields defaultValue instead of being handed to the
                // deserializer.
                return json.IsNullOrWhiteSpace() ? defaultValue : SolmeTix.Serialization.SolmeTixJson.Deserialize<T>(json);
            }

            public bool GetBool(string key, bool defaultValue = false)
            {
                // Scalar getters pass defaultValue through to the Intent, which returns it when
                // the extra is absent.
                return _intent.GetBooleanExtra(BuildKey(key), defaultValue);
            }

            public bool[] GetBoolArray(string key)
            {
                return _intent.GetBooleanArrayExtra(BuildKey(key));
            }

            public byte GetByte(string key, byte defaultValue = 0)
            {
                // Android stores bytes as signed Java bytes, so the default is sent as sbyte and
                // the result cast back; in an unchecked context 200 travels as -56 and returns as
                // 200.
                return (byte)_intent.GetByteExtra(BuildKey(key), (sbyte) defaultValue);
            }

            public byte[] GetByteArray(string key, byte[] defaultValue = null)
            {
                // Array getters get null from the Intent for a missing extra and substitute
                // defaultValue.
                return _intent.GetByteArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public double GetDouble(string key, double defaultValue = 0)
            {
                return _intent.GetDoubleExtra(BuildKey(key), defaultValue);
            }

            public double[] GetDoubleArray(string key, double[] defaultValue = null)
            {
                return _intent.GetDoubleArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public T GetEnum<T>(string key, T defaultValue = default(T)) where T : struct
            {
                // Enums are stored as Int32 extras; the round trip through object is needed
                // because a generic T cannot be cast to int directly, so T must be an enum whose
                // underlying type is int for the unboxing casts to succeed.
                return (T)(object)_intent.GetIntExtra(BuildKey(key), (int)(object)defaultValue);
            }

            public float GetFloat(string key, float defaultValue = 0)
            {
                return _intent.GetFloatExtra(BuildKey(key), defaultValue);
            }

            public float[] GetFloatArray(string key, float[] defaultValue = null)
            {
                return _intent.GetFloatArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public int GetInt32(string key, int defaultValue = 0)
            {
                return _intent.GetIntExtra(BuildKey(key), defaultValue);                
            }

            public int[] GetInt32Array(string key, int[] defaultValue = null)
            {
                return _intent.GetIntArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public long GetInt64(string key, long defaultValue = 0)
            {
                return _intent.GetLongExtra(BuildKey(key), defaultValue);
            }

            public long[] GetInt64Array(string key, long[] defaultValue = null)
            {
                return _intent.GetLongArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public string GetString(string key, string defaultValue = null)
            {
                return _intent.GetStringExtra(BuildKey(key)) ?? defaultValue;
            }

            public string[] GetStringArray(string key, string[] defaultValue = null)
            {
                return _intent.GetStringArrayExtra(BuildKey(key)) ?? defaultValue;
            }

            public void SetAsJson(string key, object value)
            {
                // Stores the value as a JSON string extra, which GetAsJson later reads back and
                // deserializes.
                _intent.PutExtra(BuildKey(key), SolmeTix.Serialization.SolmeTixJson.Serialize(value));
            }

            public void SetBool(string key, bool value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetBoolArray(string key, bool[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetByte(string key, byte value)
            {
                // Mirrors GetByte: the unsigned byte is stored as its signed bit pattern.
                _intent.PutExtra(BuildKey(key), (sbyte) value);
            }

            public void SetByteArray(string key, byte[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetDouble(string key, double value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetDoubleArray(string key, double[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetEnum<T>(string key, T value) where T : struct
            {
                // Mirrors GetEnum: the boxed enum is unboxed to int, which requires an int-based
                // enum.
                _intent.PutExtra(BuildKey(key), (int)(object)value);
            }

            public void SetFloat(string key, float value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetFloatArray(string key, float[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetInt32(string key, int value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetInt32Array(string key, int[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetInt64(string key, long value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetInt64Array(string key, long[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetString(string key, string value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }

            public void SetStringArray(string key, string[] value)
            {
                _intent.PutExtra(BuildKey(key), value);
            }
            
            /// <summary>
            /// Dispatches on the static type VALUE, not the runtime type, so Set&lt;object&gt;("k",
            /// 5) falls through to SetAsJson while Set("k", 5) goes to SetInt32. Enums are checked
            /// first and stored as Int32 to match GetEnum, and any type not listed is serialized to
            /// JSON.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void Set<VALUE>(string key, VALUE value)
            {
                var type = typeof (VALUE);
                
                if (type.IsEnum) SetInt32(key, Cast<int>(value));
                else if (type == typeof (bool))      SetBool(key, Cast<bool>(value));
                else if (type == typeof (bool[]))    SetBoolArray(key, Cast<bool[]>(value));
                else if (type == typeof (byte))      SetByte(key, Cast<byte>(value));
                else if (type == typeof (byte[]))    SetByteArray(key, Cast<byte[]>(value));
                else if (type == typeof (double))    SetDouble(key, Cast<double>(value));
                else if (type == typeof (double[]))  SetDoubleArray(key, Cast<double[]>(value));
                else if (type == typeof (float))     SetFloat(key, Cast<float>(value));
                else if (type == typeof (float[]))   SetFloatArray(key, Cast<float[]>(value));
                else if (type == typeof (long))      SetInt64(key, Cast<long>(value));
                else if (type == typeof (long[]))    SetInt64Array(key, Cast<long[]>(value));
                else if (type == typeof (string))    SetString(key, Cast<string>(value));
                else if (type == typeof (string[]))  SetStringArray(key, Cast<string[]>(value));
                else if (type == typeof (int))       SetInt32(key, Cast<int>(value));
                else if (type == typeof (int[]))     SetInt32Array(key, Cast<int[]>(value));
                else                                 SetAsJson(key, value);
            }

            /// <summary>
            /// Casts through object so a generic value can be unboxed or reference-cast to the
            /// concrete type the branch in Set has already checked for.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            T Cast<T>(object value)
            {
                return (T) value;
            }
            
            /// <summary>
            /// Unlike the generic overload, this returns null rather than a default, and it only
            /// skips null or empty strings, so a whitespace-only string still reaches Deserialize.
            /// </summary>
            public object GetAsJson(string key, Type type)
            {
                if (!ContainsKey(key)) return null;

                key = BuildKey(key);
                var json = _intent.GetStringExtra(key);
                return json.IsNullOrEmpty() ? null : SolmeTix.Serialization.SolmeTixJson.Deserialize(json, type);
            }
        }
        
    }
    
    
    /// <summary>
    /// The Android context wrapper is here as a bridge for the ExtendedLayoutInflater.  This should be present on your BindableActivity
    /// as a result of your AttachBaseContext(Android.Content.Context baseContext) override for direction support.  If you
    /// do not have this override, your app will still function, but it won't support XML binding schema for elements of extended factory
    /// support which will leverage direct binding of the UI directly
    /// </summary>
    public class AndroidContextWrapper : ContextWrapper
    {
        /// <summary>
        /// Created on the first layout inflater request and then reused for the lifetime of this
        /// wrapper.
        /// </summary>
        ExtendedLayoutInflater _inflater;
        readonly BindableActivity _activity;

        public static ContextWrapper Wrap(Context @base, BindableActivity activity)
        {
            return new AndroidContextWrapper(@base, activity);
        }

        protected AndroidContextWrapper(Context context, BindableActivity activity) : base(context)
        {
            _activity = activity;
        }

        /// <summary>
        /// Only the layout inflater service is intercepted; every other service name goes to the
        /// wrapped base context.
        /// </summary>
        public override Object GetSystemService(string name)
        {
            if (name.Equals(Context.LayoutInflaterService))
            {
                return _inflater ?? (_inflater = new ExtendedLayoutInflater(_activity));
            }

            return base.GetSystemService(name);
        }
    }
    
    /// <summary>
    /// Carries the target view and optional layout resource ids; a null id means that part is
    /// absent, and the list adapter inflates its header, footer and virtual footer only when the
    /// matching id is set.
    /// </summary>
    public class BindingParameters
    {
        public readonly View View;

        public string[] BindingFrameNames;
        
        public int? HeaderLayoutId;
        public int? FooterLayoutId;
        public int? VirtualFooterLayoutId;
        public int? SelectorLayoutId;
        public int? SelectorItemLayoutId;
        public int? SectionHeaderLayoutId;
        public int? SectionFooterLayoutId;
        public int? DateTimePickerStyle;
        
        public BindingParameters(View view)
        {
            this.View = view;
        }
    }

    public class ExtendedMenuInflater : MenuInflater
    {
        Context _context;
        
        public ExtendedMenuInflater(Context context) : base(context)
        {
            _context = context;
        }
        
        /// <summary>
        /// JNI handle constructor that Xamarin.Android uses when wrapping an existing Java
        /// instance; it does not set _context.
        /// </summary>
        protected ExtendedMenuInflater(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The base inflater first populates the menu, then the same resource is opened as an XML
        /// parser to read MenuItem and SolmeTix styleable attributes, including any BindFrame
        /// value.
        /// </summary>
        public override void Inflate(int menuRes, IMenu menu)
        {
            base.Inflate(menuRes, menu);

            var bMenu = new BindableMenu(menu);
            
            global::System.Xml.XmlReader parser = null;
            try
            {
                parser = _context.Resources.GetLayout(menuRes);
                global::Android.Util.IAttributeSet attrs = global::Android.Util.Xml.AsAttributeSet(parser);

                using (var itemAttributes = this._context.Resources.ObtainAttributes(attrs, Resource.Styleable.MenuItem))
                {
                    using (var bindingAttributes = _context.Resources.ObtainAttributes(attrs, Resource.Styleable.SolmeTix))
                    {
                        if (bindingAttributes.HasValue(Resource.Styleable.SolmeTix_BindFrame))
                        {
                            var value = new global::Android.Util.TypedValue();
                            bindingAttributes.GetValue(Resource.Styleable.SolmeTix_BindFrame, value);
                        }
            
                        bindingAttributes.Recycle();
                    }
                    itemAttributes.Recycle();
                }
            }
            catch (global::Org.XmlPull.V1.XmlPullParserException e) {
                // XML and IO failures while reading the resource are rethrown as InflateException
                // with the original as the inner exception.
                throw new global::Android.Views.InflateException ("Error inflating menu XML", e);
            }
            catch (global::Java.IO.IOException e ) {
                throw new global::Android.Views.InflateException ("Error inflating menu XML", e);
            }
            finally 
            {
                // Closes the parser even when reading fails; it stays null if GetLayout threw
                // before assignment.
                parser?.Close ();
            }
        }

        /// <summary>
        /// Passes every IMenu member straight to the wrapped menu; it derives from Java.Lang.Object
        /// because managed implementations of Java interfaces must.
        /// </summary>
        class BindableMenu : Object, IMenu
        {
            readonly IMenu Menu;

            public BindableMenu(IMenu menu)
            {
                Menu = menu;
            }

            public bool HasVisibleItems
            {
                get => Menu.HasVisibleItems;
            }

            public IMenuItem Add(int titleRes)
            {
                return Menu.Add(titleRes);
            }

            public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
            {
                return Menu.Add(groupId, itemId, order, titleRes);
            }

            public IMenuItem Add(int groupId, int itemId, int order, global::Java.Lang.ICharSequence title)
            {
                return Menu.Add(groupId, itemId, order, title);
            }

            public IMenuItem Add(global::Java.Lang.ICharSequence title)
            {
                return Menu.Add(title);
            }

            public int AddIntentOptions(int groupId, int itemId, int order, global::Android.Content.ComponentName caller, global::Android.Content.Intent[] specifics, global::Android.Content.Intent intent, [global::Android.Runtime.GeneratedEnum] MenuAppendFlags flags, IMenuItem[] outSpecificItems)
            {
                return Menu.AddIntentOptions(groupId, itemId, order, caller, specifics, intent, flags, outSpecificItems);
            }

            public ISubMenu AddSubMenu(int titleRes)
            {
                return Menu.AddSubMenu(titleRes);
            }

            public ISubMenu AddSubMenu(int groupId, int itemId, int order, int titleRes)
            {
                return Menu.AddSubMenu(groupId, itemId, order, titleRes);
            }

            public ISubMenu AddSubMenu(int groupId, int itemId, int order, global::Java.Lang.ICharSequence title)
            {
                return Menu.AddSubMenu(groupId, itemId, order, title);
            }

            public ISubMenu AddSubMenu(global::Java.Lang.ICharSequence title)
            {
                return Menu.AddSubMenu(title);
            }

            public void Clear()
            {
                Menu.Clear();
            }

            public void Close()
            {
                Menu.Close();
            }

            public IMenuItem FindItem(int id)
            {
                return Menu.FindItem(id);
            }

            public IMenuItem GetItem(int index)
            {
                return Menu.GetItem(index);
            }

            public bool IsShortcutKey([global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
            {
                return Menu.IsShortcutKey(keyCode, e);
            }

            public bool PerformIdentifierAction(int id, [global::Android.Runtime.GeneratedEnum] MenuPerformFlags flags)
            {
                return Menu.PerformIdentifierAction(id, flags);
            }

            public bool PerformShortcut([global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e, [global::Android.Runtime.GeneratedEnum] MenuPerformFlags flags)
            {
                return Menu.PerformShortcut(keyCode, e, flags);
            }

            public void RemoveGroup(int groupId)
            {
                Menu.RemoveGroup(groupId);
            }

            public void RemoveItem(int id)
            {
                Menu.RemoveItem(id);
            }

            public void SetGroupCheckable(int group, bool checkable, bool exclusive)
            {
                Menu.SetGroupCheckable(group, checkable, exclusive);
            }

            public void SetGroupEnabled(int group, bool enabled)
            {
                Menu.SetGroupEnabled(group, enabled);
            }

            public void SetGroupVisible(int group, bool visible)
            {
                Menu.SetGroupVisible(group, visible);
            }

            public void SetQwertyMode(bool isQwerty)
            {
                Menu.SetQwertyMode(isQwerty);
            }

            public int Size()
            {
                return Menu.Size();

            }
        }
    }

    /// <summary>
    /// Supplies and binds header, footer, section and cell views for a list frame, using layout ids
    /// from BindingParameters and view factories from AndroidPageHelper.
    /// </summary>
    public class IndependentListFrameToListViewAdapter : IListFrameToListViewAdapter
    {
        readonly BindingParameters _params;
        readonly IListFrame _frame;
        readonly Context _context;
        readonly LayoutInflater _inflater;

        View _header;
        View _footer;

        readonly Object _pageView;
        readonly View _listView;

        /// <summary>
        /// Header and footer are inflated here once with no parent, so the table header and footer
        /// methods return the same instances on every call, or null when no id was given.
        /// </summary>
        public IndependentListFrameToListViewAdapter(Object pageView, IListFrame frame, View listView, Context context, BindingParameters @params)
        {
            _listView = listView;
            _pageView = pageView;
            _params = @params;
            _context = context;

            _frame = frame;
            _inflater = LayoutAttributesHelper.GetInflater(context);

            if (@params.HeaderLayoutId.HasValue)
                _header = _inflater.Inflate(@params.HeaderLayoutId.Value, null);

            if (@params.FooterLayoutId.HasValue)
                _footer = _inflater.Inflate(@params.FooterLayoutId.Value, null);
        }

        /// <summary>
        /// For a RecyclerView with a LinearLayoutManager (GridLayoutManager included, as it derives
        /// from it), the cell fills the cross axis: a vertical list gives MatchParent width and
        /// WrapContent height, a horizontal one the reverse.
        /// </summary>
        public void BindCellView(CellBindingArgs args)
        {
            // handle explicit fixing of the cell size prior to binding
            if (_listView is RecyclerView rv && rv.GetLayoutManager() is LinearLayoutManager llm)
            {
                args.Cell.LayoutParameters = llm.Orientation == RecyclerView.Vertical ? 
                    new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) : 
                    new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
            }
            
            // The list view is set as the cell's parent before binding; cells that do not
            // implement IBindableCell are left unbound.
            ObjectExtensionMethods.SetParentView(args.Cell, _listView);
            (args.Cell as IBindableCell)?.BindItem(args.Item, args.PositionInSection);
        }

        public View CreateCellView(string cellStyle)
        {
            // The cell layout is chosen purely by cellStyle; the page view and context are passed
            // for instantiation.
            return AndroidPageHelper.InstantiateItemCell(_pageView, _context, cellStyle);
        }

        public View CreateSectionHeaderView(string category)
        {
            // The header view type comes from the frame's style for the category, not from the
            // category name itself.
            return AndroidPageHelper.InstantiateHeaderView(_pageView, _context, _frame.GetCategoryStyle(category));
        }

        public void BindSectionHeaderView(View view, string category)
        {
            BindBindableView(view, category);
        }

        public View CreateSectionFooterView(string category)
        {
            return AndroidPageHelper.InstantiateFooterView(_pageView, _context, _frame.GetCategoryStyle(category));
        }

        public void BindSectionFooterView(View view, string category)
        {
            BindBindableView(view, category);
        }
        
        /// <summary>
        /// When the frame returns a model for the category that is not just the category string
        /// echoed back, the view is bound directly with FrameBinder; e.g. GetCategoryModel("Fruit")
        /// returning "Fruit" counts as no model. Otherwise the view must be a BindableView whose
        /// linker context is null or a RawBindingContext, or the casts throw.
        /// </summary>
        void BindBindableView(View view, string category)
        {
            var model = _frame.GetCategoryModel(category);
            
            // binding the model here still allows the developer to override this entirely via this call chain
            bool isSelf = model is string && (string) model == category;
            if (model != null && !isSelf)
            {
                FrameBinder.Bind(view, model);
                return;
            }
            
            // otherwise, dataflow is managed via a BindableView instance which contains its DataSourceLinker 
            // context pipelining.  Extending that bindable view implementation is advised.
            var linker = ((BindableView) view).AttachedLinker;
            
            // We can reuse this context adapter here in subsequent binding calls for the PagedView.  Creation shouldn't be wasted.
            var context = (Core.RawBindingContext) linker.Context;

            var style = _frame.GetCategoryStyle(category);

            // Set on each call, before either the first BindContext or a later
            // RebindCurrentContext.
            view.SetParentView(_listView);

            // First bind creates the context with Category and Style and binds it against the page
            // and list views; later binds overwrite those two values on the same context and
            // rebind, so a recycled view picks up its new category without a new context.
            if (context == null)
            {
                context = new Core.RawBindingContext();
                context.Values["Category"] = category;
                context.Values["Style"] = style;

                linker.BindContext(_pageView, _listView, context);
            }
            else
            {
                context.Values["Category"] = category;
                context.Values["Style"] = style;

                linker.RebindCurrentContext();
            }
        }

        /// <summary>
        /// Returns the instance inflated in the constructor, possibly null, rather than inflating a
        /// new view.
        /// </summary>
        public View CreateTableHeaderView()
        {
            return _header;
        }

        public View CreateTableFooterView()
        {
            return _footer;
        }

        /// <summary>
        /// Unlike the table header and footer, a new virtual footer is inflated on every call; it
        /// returns null when no id is set.
        /// </summary>
        public View CreateVirtualFooterView()
        {
            if (_params.VirtualFooterLayoutId.HasValue)
            {
                var view = _inflater.Inflate(_params.VirtualFooterLayoutId.Value, null);

                if (view != null)
                {
                    // handle explicit cell sizing for RecyclerView
                    if (_listView is RecyclerView rv && rv.GetLayoutManager() is LinearLayoutManager llm)
                    {
                        view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, 
                            ViewGroup.LayoutParams.WrapContent);
                    }
                }

                return view;
            }

            return null;
        }
    }
}
