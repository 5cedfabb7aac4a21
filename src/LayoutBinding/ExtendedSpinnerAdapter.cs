/*
 * Adapts a selector frame's options to an Android Spinner. The count and the indexer read the
 * frame's Items sequence on every call, so the adapter keeps no copy of its own. The closed
 * spinner shows the frame's overall DisplayText, and each dropdown row shows its option's
 * DisplayText. Both views inflate layouts taken from the binding parameters. When no layout is
 * given, they fall back to built-in default layouts and log a warning.
 */
using Android.App;
using Android.Widget;
using Android.Views;
using SolmeTix.Extended.Android;
using System;
using System.Linq;
using _Microsoft.Android.Resource.Designer;

namespace SolmeTix.Extended.Android.LayoutBinding;

public class ExtendedSpinnerAdapter: BaseAdapter<ISelectorOption>
{
    private ISelectorFrame _frame;
    private Activity _context;
    private int? _selectorLayoutId;
    private int? _selectorItemLayoutId;
    
    public ExtendedSpinnerAdapter(ISelectorFrame frame, Activity context, BindingParameters @params)
    {
        _frame = frame;
        _context = context;

        _selectorLayoutId = @params.SelectorLayoutId;
        _selectorItemLayoutId = @params.SelectorItemLayoutId;
    }

    public override long GetItemId(int position)
    {
        return position;
    }

    public override int Count => _frame.Items?.Count() ?? 0;

    public override ISelectorOption this[int position]
    {
        get
        {
            // A position at or past the end returns null instead of throwing, so with 2 items,
            // position 2 yields null.
            if (_frame.Items == null || _frame.Items.Count() <= position)
                return null;

            // Items is enumerated again and copied into an array on each lookup.
            return _frame.Items.ToArray()[position];
        }
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        // A recycled convertView is reused as it is, and a layout is inflated only when none is
        // supplied.
        View result = convertView;
        if (result == null)
        {
            if (_selectorLayoutId.HasValue) 
            {
                result = _context.LayoutInflater.Inflate(_selectorLayoutId.Value, null);
            }else
            { 
                Log.Warn("Для Spinner использован View по умолчанию. Проверте, что указан SpinnerLayout"); 
                result = _context.LayoutInflater.Inflate(Resource.Layout.layout_encoredefaultspinnerview, null);
            }
        }

        

        // The first TextView gets the frame's text whatever the position, so the collapsed spinner
        // shows the frame rather than the selected item.
        result.FindViewByType<TextView>().Text = _frame.DisplayText;

        return result;
    }


    public override View GetDropDownView(int position, View convertView, ViewGroup parent)
    {
        View result = convertView;
        if (result == null)
        {
            if (_selectorItemLayoutId.HasValue) 
            { 
                result = _context.LayoutInflater.Inflate(_selectorItemLayoutId.Value, null);
            }else
            { 
                Log.Warn("Для элемента Spinner использован View по умолчанию. Проверте, что указан SpinnerItemLayout"); 
                result = _context.LayoutInflater.Inflate(Resource.Layout.layout_encoredefaultspinneritemview, null);
            }
        }

        // Going through the indexer means a missing option leaves the text null instead of
        // throwing.
        result.FindViewByType<TextView>().Text = this[position]?.DisplayText;

        return result;
    }
}
