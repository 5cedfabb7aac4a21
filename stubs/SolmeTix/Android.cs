// Stand-in for the SolmeTix core (not published): its Android-typed contracts (list frames and their
// list view adapters, cells, date-time pickers).
using SolmeTix.Extended.Core;

namespace SolmeTix.Android
{
    public interface IListFrame
    {
        string GetCategoryStyle(string category);

        // The category string itself when the category has no model of its own.
        object GetCategoryModel(string category);
    }

    public class CellBindingArgs
    {
        public global::Android.Views.View Cell { get; set; }

        public object Item { get; set; }

        public ItemPositionEnum PositionInSection { get; set; }
    }

    public interface IListFrameToListViewAdapter
    {
        void BindCellView(CellBindingArgs args);
        global::Android.Views.View CreateCellView(string cellStyle);
        global::Android.Views.View CreateSectionHeaderView(string category);
        void BindSectionHeaderView(global::Android.Views.View view, string category);
        global::Android.Views.View CreateSectionFooterView(string category);
        void BindSectionFooterView(global::Android.Views.View view, string category);
        global::Android.Views.View CreateTableHeaderView();
        global::Android.Views.View CreateTableFooterView();
        global::Android.Views.View CreateVirtualFooterView();
    }

    public interface IDateTimePickerAdapter
    {
        // Null: the layout set no picker style.
        int? GetPickerTheme();
    }

    public class DateTimeFrame : Frame
    {
    }
}
