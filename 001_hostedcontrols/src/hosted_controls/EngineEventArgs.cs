/*
 * Event payload of four public string fields, each null until assigned.
 */
using System;

namespace hosted_controls
{
	public class EngineEventArgs : EventArgs
	{
		public string SenderType;
		public string SenderKey;
		public string EventType;

		public string EventValue;
	}
}
