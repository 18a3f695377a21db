/*
 * Event data carrying one flag for a selection change, fixed at construction and read through
 * GetIsSelected.
 */
using System;

namespace tortario.controls {
	public class SelectionChangedEventArgs : EventArgs {
		private bool isSelected;

		public SelectionChangedEventArgs(bool isSelected) {
			this.isSelected = isSelected;
		}

		public bool GetIsSelected() { 
			return isSelected;
		}
	}
}
