/*
 * A WPF behavior on a Window that forces the window to the foreground when its bound
 * ApplicationState changes to any state outside a short quiet list. Silent monitor mode suppresses
 * this entirely.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using License;
using ZACSCommon;


namespace ZENLAVO.ZAWindow
{
	// these are for force-foregrounding the ui when states change
	public class ActivateBehavior : Behavior<Window>
	{
		/// <summary>
		/// The property is registered as "ApplicationState", the name bindings use, even though the
		/// field is named ActivatedProperty.
		/// </summary>
		public static readonly DependencyProperty ActivatedProperty =
			DependencyProperty.Register("ApplicationState", typeof(smApplicationState),
			typeof(ActivateBehavior), new PropertyMetadata(OnApplicationStateChanged));

		public smApplicationState ApplicationState
		{
			get { return (smApplicationState)GetValue(ActivatedProperty); }
			set { SetValue(ActivatedProperty, value); }
		}

		private static void OnApplicationStateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// With UiSilent enabled, no state change ever raises the window.
			if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.UiSilent))
			{
				Logger.Debug("Not popping UI: monitor mode");
				return;
			}

			ActivateBehavior behavior = (ActivateBehavior)dependencyObject;
			// The state is read from the window's DataContext, not from e.NewValue, so the two
			// must agree when the binding fires.
			IStateSettings dataContext = (IStateSettings)behavior.AssociatedObject.DataContext;

			// A minimized window must be restored to Normal before it is activated. Otherwise
			// Activate leaves it in the taskbar.
			if (behavior.AssociatedObject.WindowState == WindowState.Minimized && IsBringToFrontState(dataContext.ApplicationState))
			{
				behavior.AssociatedObject.Show();
				behavior.AssociatedObject.WindowState = WindowState.Normal;
			}

			if (IsBringToFrontState(dataContext.ApplicationState))
			{
				behavior.AssociatedObject.Show();
				behavior.AssociatedObject.Activate();
			}
		}

		protected override void OnAttached()
		{
			base.AssociatedObject.Activated += OnActivated;
			base.AssociatedObject.Deactivated += OnDeactivated;
		}

		protected override void OnDetaching()
		{
			base.AssociatedObject.Activated -= OnActivated;
			base.AssociatedObject.Deactivated -= OnDeactivated;
		}

		private void OnActivated(object sender, EventArgs eventArgs)
		{
		}

		private void OnDeactivated(object sender, EventArgs eventArgs)
		{
		}

		/// <summary>
		/// Only the six listed states stay quiet; any other value, including states added to the
		/// enum later, pops the window.
		/// </summary>
		private static bool IsBringToFrontState(smApplicationState State)
		{
			switch (State)
			{
			// these are the boring ones, we dont' want to pop windows
			case smApplicationState.eAS_On:
			case smApplicationState.eAS_Off:
			case smApplicationState.eAS_Off_ServerNotFound:
			case smApplicationState.eAS_Off_Canceled:
			case smApplicationState.eAS_ActivationGreen:
			case smApplicationState.eAS_ActivationRed:
				return false;
			default:
				return true;
			}
		}
	}
}
