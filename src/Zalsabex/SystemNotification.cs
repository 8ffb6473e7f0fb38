/*
 * Exposes platform sleep, wake and clock-change notifications as .NET events on a single lazily
 * created instance. The private constructor hands a Report adapter to the platform watcher, and
 * the adapter forwards each callback to the matching Raise method.
 */
using System;
using Base;

namespace Zalsabex
{
	public class SystemNotification
	{
		public event Action? WillSleep;
		public event Action? DidWake;
		public event Action? TimeChanged;

		/// <summary>
		/// Implements ISystemNotificationReport on a private type, so platform callbacks reach this
		/// instance only through the Raise methods.
		/// </summary>
		private sealed class Report : ISystemNotificationReport
		{
			private readonly SystemNotification _owner;

			public Report(SystemNotification owner)
			{
				_owner = owner;
			}

			public void WillSleep()
			{
				_owner.RaiseWillSleep();
			}

			public void DidWake()
			{
				_owner.RaiseDidWake();
			}

			public void TimeChanged()
			{
				_owner.RaiseTimeChanged();
			}
		}

		/// <summary>
		/// Get the singleton instance of this class.
		/// </summary>
		/// <value>The instance.</value>
		public static SystemNotification Instance { get { return Singleton.i; } }

		private SystemNotification()
		{
			PlatformToolsAccess.SystemNotification.Watch(new Report(this));
		}

		public void RaiseWillSleep()
		{
			// The null check skips raising when nothing is subscribed.
			if (WillSleep != null) WillSleep();
		}

		public void RaiseDidWake()
		{
			if (DidWake != null) DidWake();
		}

		public void RaiseTimeChanged()
		{
			if (TimeChanged != null) TimeChanged();
		}

		/// <summary>
		/// The instance is created when Singleton's static field is first read, which happens on
		/// the first access to Instance.
		/// </summary>
		private class Singleton
		{
			internal static readonly SystemNotification i = new SystemNotification();
		}
	}
}
