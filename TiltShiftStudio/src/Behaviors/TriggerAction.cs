/*
 * Trigger actions that answer Prism interaction requests by showing a window. Each Invoke casts
 * the parameter to InteractionRequestedEventArgs and reads the Confirmation in its Context. It
 * opens a window owned by the associated element as a MainView, stores in Confirmed whether the
 * user accepted, and then calls Callback so the requester can read the answer. The settings and
 * export windows bind to the Confirmation's Content. ExportCancelAction uses a Telerik confirm
 * dialog that does not block, so it finishes the request from that dialog's Closed handler
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

using Telerik.Windows.Controls;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

using TiltShiftStudio.Views;

namespace TiltShiftStudio.Behaviors
{
	/// <summary>
	/// Base class for the dialog actions below; it adds a bindable Command dependency property
	/// whose default is null.
	/// </summary>
	public abstract class TriggerActionBase : TriggerAction<FrameworkElement>
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
			typeof(ICommand), typeof(TriggerActionBase), new UIPropertyMetadata(null));

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		} 
	}

	public class MovieSettingDialogAction : TriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
			Confirmation confirmation = args.Context as Confirmation;
			MovieSettingWindow window = new MovieSettingWindow();
			// If AssociatedObject is not a MainView, the cast yields null and the window opens
			// with no owner, so it is not centered over the main view.
			window.Owner = AssociatedObject as MainView;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.DataContext = confirmation.Content;
			window.ShowDialog();
			// DialogResult is a nullable bool, and comparing it to true maps both false and null
			// (closed without a result) to not confirmed.
			confirmation.Confirmed = window.DialogResult == true;
			window.Dispose();
			// Callback must come after Confirmed is set, because the requester reads the
			// Confirmation when it is called back.
			args.Callback();
		}
	}

	public class SoundSettingDialogAction : TriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
			Confirmation confirmation = args.Context as Confirmation;
			SoundSettingWindow window = new SoundSettingWindow();
			window.Owner = AssociatedObject as MainView;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.DataContext = confirmation.Content;
			window.ShowDialog();
			confirmation.Confirmed = window.DialogResult == true;
			window.Dispose();
			args.Callback();
		}
	}

	public class MovieExportDialogAction : TriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
			Confirmation confirmation = args.Context as Confirmation;
			ExportWindow window = new ExportWindow();

			window.DataContext = confirmation.Content;
			window.Owner = AssociatedObject as MainView;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.ShowDialog();

			confirmation.Confirmed = window.DialogResult == true;
			args.Callback();
		}
	}

	public class ExportCancelAction : TriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
			Confirmation confirmation = args.Context as Confirmation;
			// Confirmed is only ever set to true, in the Closed handler; on cancel it keeps
			// whatever value it had. The dialog does not wait for the answer, so Callback runs
			// from Closed.
			RadWindow.Confirm(new DialogParameters
			{
				Owner = AssociatedObject as MainView,
				Header = String.Format(Properties.Resources.Caption),
				Content = String.Format(Properties.Resources.Confirm_ExportCancel),
				Theme = new Expression_DarkTheme(),
				Closed = (senderWnd, e) =>
				{
					if (e.DialogResult == true)
					{
						confirmation.Confirmed = true;
					}
					args.Callback();
				}
			});
		}
	}

	public class AboutBoxAction : TriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
			Confirmation confirmation = args.Context as Confirmation;
			// AboutBox takes its owner through the constructor and gets no DataContext from the
			// confirmation, but its result is reported the same way.
			AboutBox window = new AboutBox(AssociatedObject as MainView);
			window.ShowDialog();
			confirmation.Confirmed = window.DialogResult == true;
			args.Callback();
		}
	} 
}
