/*
 * Event handlers and undo/redo history for the main window. Menu handlers either open a URL taken
 * from StringTable or show a modal dialog owned by this window. Window_Loaded runs the startup
 * checks, and CheckForUpdates(false) comes last. RecordHistory, Undo and Redo share two stacks of
 * ImageSet snapshots: pendingItems for undo and completedItems for redo. Each change to those
 * stacks ends in UpdateMenuItems, which keeps two menu items' IsEnabled in step with the stack
 * counts.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Collections.Generic;
using System.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace App.Layout
{
	public partial class MainWindow2 : Window
	{
		private void ZalvoLioOnTwitter_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(StringTable.GetString(2124));
		}

		private void ZalvoLioOnFacebook_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(StringTable.GetString(2207));
		}

		private void RegisterZalvoLio_Click(object sender, RoutedEventArgs e)
		{
			RegisterDialog dlgRegistration = new RegisterDialog();
			// Setting Owner centres the modal dialog on this window and keeps it in front of it.
			dlgRegistration.Owner = this;
			dlgRegistration.ShowDialog();
		}

		private void PurchaseZalvoLio_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(StringTable.GetString(6103));
		}

		private void Preferences_Click(object sender, RoutedEventArgs e)
		{
			PreferencesDialog dlgPreferences = new PreferencesDialog();
			dlgPreferences.Owner = this;
			dlgPreferences.ShowDialog();
		}

		private void AboutZalvoLio_Click(object sender, RoutedEventArgs e)
		{
			AboutDialog dlgAboutZalvoLio = new AboutDialog();
			dlgAboutZalvoLio.Owner = this;
			dlgAboutZalvoLio.ShowDialog();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Logger.Log(StringTable.GetString(18551));

			// Only trial level 1 shows ZoomButton and prompts for registration, before the
			// registry settings are applied. Every other level collapses the button.
			if ((int)DeviceSource.GetTrialLevel() == 1)
			{
				ZoomButton.Visibility = Visibility.Visible;

				RegisterDialog dlgRegistration = new RegisterDialog();
				dlgRegistration.Owner = this;
				dlgRegistration.ShowDialog();
			}
			else
			{
				ZoomButton.Visibility = Visibility.Collapsed;
			}

			DeviceSource.ApplyRegistrySettings();

			bool isActivated = SettingsStore.GetBool(StringTable.GetString(2292));
			if (!isActivated)
			{
				ActivationDialog dlgActivation = new ActivationDialog();
				dlgActivation.Owner = this;
				dlgActivation.ShowDialog();
			}

			// Setting isDirty to true after the dialog closes lets startupDialog show at most
			// once, even if Loaded fires again.
			if (startupDialog != null && !isDirty)
			{
				Logger.Log(StringTable.GetString(18590));

				startupDialog.Owner = this;
				startupDialog.ShowDialog();

				isDirty = true;
			}

			CheckForUpdates(false);
		}

		public void ShowErrorMessage()
		{
			string caption = StringTable.GetString(18637);
			string message = StringTable.GetString(18676);
			MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public void ShowInfoMessage()
		{
			string caption = StringTable.GetString(18896);
			string message = StringTable.GetString(18927);
			MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Any new history entry clears the redo stack, so a redo branch is lost once a fresh
		/// change is recorded.
		/// </summary>
		public void RecordHistory(bool addSnapshot, bool throttle, string description)
		{
			Logger.Log(string.Concat(StringTable.GetString(19119), description));
			completedItems.Clear();

			bool wasDirty = true;

			// Any pending dirty state is read and reset here, and ShowUpdateInfo runs only if the
			// layout had been dirty.
			if (!layout.IsDirty)
			{
				wasDirty = false;
			}

			layout.IsDirty = false;

			if (wasDirty)
			{
				ShowUpdateInfo();
			}

			if (addSnapshot && layout != null)
			{
				TimeSpan elapsed = DateTime.Now - lastSnapshotTime;
				// With throttle set, at most one snapshot is taken per second. For example, calls
				// 0.4 s apart add one entry, and the next is added only once more than 1.0 s has
				// passed since lastSnapshotTime.
				if (!throttle || elapsed.TotalSeconds > 1.0)
				{
					lastSnapshotTime = DateTime.Now;
					ImageSet historyItem = CreateSnapshot();
					pendingItems.Add(historyItem);
				}
			}

			Logger.Log(string.Format(StringTable.GetString(19170), pendingItems.Count));
			Logger.Log(string.Format(StringTable.GetString(19231), completedItems.Count));

			UpdateMenuItems();
		}

		private ImageSet CreateSnapshot()
		{
			if (layout != null)
			{
				ImageSet snapshot = new ImageSet();
				string json = layout.ToJson(false);
				snapshot.Key = json;

				// A new dictionary is built so later adds or removes in layout.ImageCache don't
				// change this snapshot, though the BitmapImage objects stay shared.
				Dictionary<string, BitmapImage> pages = new Dictionary<string, BitmapImage>();
				foreach (KeyValuePair<string, BitmapImage> item in layout.ImageCache)
				{
					pages.Add(item.Key, item.Value);
				}

				snapshot.Pages = pages;
				snapshot.Thumbnail = layout.Image;
				return snapshot;
			}

			return null;
		}

		public void Undo()
		{
			if (pendingItems.Count > 0)
			{
				// The current state is pushed onto the redo stack before the newest undo entry is
				// popped, so Redo can return to it.
				ImageSet currentItem = CreateSnapshot();
				completedItems.Add(currentItem);

				ImageSet historyItem = pendingItems[pendingItems.Count - 1];
				pendingItems.RemoveAt(pendingItems.Count - 1);

				Dictionary<object, object> properties = JsonConvert.DeserializeObject<Dictionary<object, object>>(historyItem.Key);
				// The stored JSON names which CanvasTool to rebuild through CreateImageSource. Its
				// properties, page cache and thumbnail are then put back before ApplyLayout swaps
				// it in.
				string toolName = (string)properties[StringTable.GetString(11702)];

				CanvasTool tool = CreateImageSource(toolName);
				tool.ActiveTool = this;
				tool.ReadProperties(properties);
				tool.ImageCache = historyItem.Pages;
				tool.Image = historyItem.Thumbnail;

				ApplyLayout(tool);
				// Clearing IsDirty keeps the restored state from counting as a new unsaved change.
				layout.IsDirty = false;
				ShowUpdateInfo();

				Logger.Log(string.Format(StringTable.GetString(19292), pendingItems.Count));
				Logger.Log(string.Format(StringTable.GetString(19353), completedItems.Count));
			}
			else
			{
				// An empty undo stack only beeps, though the menu state is still refreshed below.
				SystemSounds.Beep.Play();
			}

			UpdateMenuItems();
		}

		public void Redo()
		{
			if (completedItems.Count > 0)
			{
				// Mirrors Undo with the two stacks swapped. The current state goes to the undo
				// stack and the newest redo entry is restored.
				ImageSet currentItem = CreateSnapshot();
				pendingItems.Add(currentItem);

				ImageSet historyItem = completedItems[completedItems.Count - 1];
				completedItems.RemoveAt(completedItems.Count - 1);

				Dictionary<object, object> properties = JsonConvert.DeserializeObject<Dictionary<object, object>>(historyItem.Key);
				string toolName = (string)properties[StringTable.GetString(11702)];

				CanvasTool tool = CreateImageSource(toolName);
				tool.ActiveTool = this;
				tool.ReadProperties(properties);
				tool.ImageCache = historyItem.Pages;
				tool.Image = historyItem.Thumbnail;

				ApplyLayout(tool);
				layout.IsDirty = false;
				ShowUpdateInfo();

				Logger.Log(string.Format(StringTable.GetString(19414), pendingItems.Count));
				Logger.Log(string.Format(StringTable.GetString(19475), completedItems.Count));
			}
			else
			{
				SystemSounds.Beep.Play();
			}

			UpdateMenuItems();
		}

		public void UpdateMenuItems()
		{
			// FileMenuItem tracks whether undo is possible, and HelpMenuItem tracks whether redo
			// is possible.
			FileMenuItem.IsEnabled = pendingItems.Count > 0;
			HelpMenuItem.IsEnabled = completedItems.Count > 0;
		}

		private void zoomView_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				PanContent(e);
				return;
			}

			// Any move without the left button pressed is passed to HandleMouseRightButtonUp.
			HandleMouseRightButtonUp(e);
		}
	}
}
