/*
 * Event arguments that carry one string.
 */
using System;

namespace BaseClasses.WPF
{
    public class StringEventArgs : EventArgs
    {
		private string _stringItem;

		public string StringItem
		{
			get
			{
				return _stringItem;
			}
			set
			{
				_stringItem = value;
			}
		}

		public StringEventArgs(string item)
		{
			StringItem = item;
		}
    }
}
