/*
 * Copies the picker style from the binding parameters at construction and returns it unchanged as
 * the picker theme, passing null through.
 */
using SolmeTix.Android;

namespace SolmeTix.Extended.Android.LayoutBinding
{
    public class ExtendedDateTimePickerAdapter : IDateTimePickerAdapter
    {
        private DateTimeFrame _frame;
        private int? _dateTimePickerStyle;

        public ExtendedDateTimePickerAdapter(DateTimeFrame frame, BindingParameters @params)
        {
            _frame = frame;
            // Read once here, so later changes to the parameters are not seen.
            _dateTimePickerStyle = @params.DateTimePickerStyle;
        }

        public int? GetPickerTheme()
        {
            return _dateTimePickerStyle;
        }
    }
}
