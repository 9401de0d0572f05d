/*
 * Holds the text of a numeric input field and checks it on every change. Setting Value runs
 * Validate only when the text actually changed. Validate sets Error, and setting Error also raises
 * a change for HasError. The Get methods parse the same text through Utils and return null when
 * parsing fails.
 */
using AGATHA_Resources;
using DataAccess;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.VM
{
    public class DoubleTextBoxVM : BaseVM
    {
        private string _value;
        private string _error;
        private readonly double? _min;
        private readonly double? _max;

        public string Value
        {
            get => _value;
            set
            {
                // SetField returns false when the text is unchanged, so the same text is not
                // validated twice.
                if (!SetField(ref _value, value))
                {
                    return;
                }

                Validate();
            }
        }

        public string Error
        {
            get => _error;
            private set
            {
                if (!SetField(ref _error, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => _error != null;

        public DoubleTextBoxVM(double initialValue, double? min, double? max)
        {
            // Written straight to the field, so no validation runs and Error stays null until the
            // first edit.
            _value = initialValue.ToString();
            _min = min;
            _max = max;
        }

        public double? GetDoubleValue()
        {
            if (Utils.TryParseDouble(Value, out var v))
            {
                return v;
            }

            return null;
        }
        
        public int? GetIntValue()
        {
            if (Utils.TryParse<int>(Value, out var v))
            {
                return v;
            }

            return null;
        }

        private void Validate()
        {
            if (!double.TryParse(Value, out var v))
            {
                Error = "Invalid Value";
                return;
            }

            // Both bounds are inclusive. With min 0 and max 10, "10" passes, while "12" gives
            // "Value cannot be greater than 10".
            if (_min != null && v < _min.Value)
            {
                Error = "Value cannot be lower than " + _min.Value;
                return;
            }

            if (_max != null && v > _max.Value)
            {
                Error = "Value cannot be greater than " + _max.Value;
                return;
            }

            Error = null;
        }
    }
}
