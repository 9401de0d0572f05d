/*
 * Holds one progress report; Percentage is recomputed only when Value is set, so Total must be set
 * first, as the constructor does: total 200 and value 50 give 0.25.
 */
using System;

namespace DataAccess.Blob
{
	public class BlobProgressEventArgs : EventArgs
	{
		public BlobProgressEventArgs(int total, int value, string msg)
		{
			Total = total;
			Value = value;
			Message = msg;
		}

		public int Total { get; set; }

		public float Percentage { get; private set; }

		private int _value;

		public int Value
		{
			get => _value;
			set
			{
				_value = value;
				Percentage = (float)value / Total;
			}
		}

		public string Message { get; set; }
	}
}
