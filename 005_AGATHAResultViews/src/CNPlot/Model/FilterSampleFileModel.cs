/*
 * Holds one sample's id, barcode and position with a checkbox state that notifies bound listeners
 * when it changes.
 */
using System.ComponentModel;

namespace AGATHA_ResultViews.CNPlot.Model {
    public class FilterSampleFileModel : INotifyPropertyChanged {
        private bool _isChecked;
        public bool IsChecked {
            get => _isChecked;
            set {
                // Raises the notification on every assignment, even when the value is unchanged.
                _isChecked = value;
                this.OnChanged("IsChecked");
            }
        }
        /// <summary>
        /// These properties raise no change notification, so later edits won't reach bound views.
        /// </summary>
        public string Id { get; set; }
        public string Barcode { get; set; }
        public string Position { get; set; }

        public FilterSampleFileModel(string id, string barcode, string position, bool isChecked = true) {
            Id = id;
            Barcode = barcode;
            Position = position;
            // A new instance starts checked unless the caller passes false.
            IsChecked = isChecked;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
