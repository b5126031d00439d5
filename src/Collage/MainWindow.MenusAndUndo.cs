/*
 * Handles the application menu commands, window startup, and the collage undo/redo history. The
 * menu handlers and Window_Loaded open modal dialogs owned by this window, and Window_Loaded
 * starts an update check once its dialogs close. selectedLayers acts as the undo stack and
 * clipboardLayers as the redo stack, and both hold CollageState snapshots. MakeDocumentDirty
 * pushes snapshots and clears redo; Undo and Redo move the current state onto the opposite stack
 * and rebuild the canvas from a popped snapshot. UpdateUndoRedoMenus must run after any stack
 * change to keep two menu items in step with the stack counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace Collage
{
	public partial class MainWindow : Window
	{
		private void RegisterZalvoLio_Click(object sender, RoutedEventArgs e)
		{
			RegisterWindow registerWindow = new RegisterWindow();
	    	// Setting Owner before ShowDialog keeps the modal dialog above this window; ShowDialog
	    	// blocks until it closes.
	    	registerWindow.Owner = this;
			registerWindow.ShowDialog();
		}

		private void PurchaseZalvoLio_Click(object sender, RoutedEventArgs e)
		{
	    	Process.Start("https://www.photo-store.example/buy-windows.html?utm_source=winapp");
		}

		private void Preferences_Click(object sender, RoutedEventArgs e)
		{
			PreferencesWindow preferencesWindow = new PreferencesWindow();
	    	preferencesWindow.Owner = this;
			preferencesWindow.ShowDialog();
		}

		private void AboutZalvoLio_Click(object sender, RoutedEventArgs e)
		{
			AboutWindow aboutWindow = new AboutWindow();
	    	aboutWindow.Owner = this;
			aboutWindow.ShowDialog();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			GeometryHelper.Log("Window_Loaded Start");
			// The help button and the registration dialog appear only when GetSettings returns
			// FontSizeOption.Size25; any other value collapses the button.
			if (Registration.GetSettings() == FontSizeOption.Size25)
			{
				helpButton.Visibility = Visibility.Visible;
				RegisterWindow registerWindow = new RegisterWindow();
				registerWindow.Owner = this;
				registerWindow.ShowDialog();
			}
			else
			{
				helpButton.Visibility = Visibility.Collapsed;
			}
			Registration.CheckPiracy();
			if (!PersistentStore.GetBool(""))
			{
				GettingStartedWindow gettingStartedWindow = new GettingStartedWindow();
				gettingStartedWindow.Owner = this;
				gettingStartedWindow.ShowDialog();
			}
			// Setting hasPendingChanges after showing the dialog keeps this branch from showing it
			// again on a later load.
			if (this.picturesNotFoundWindow != null && !hasPendingChanges)
			{
				GeometryHelper.Log("show from Window_Loaded");
				picturesNotFoundWindow.Owner = this;
				picturesNotFoundWindow.ShowDialog();
				hasPendingChanges = true;
			}
			// Because each ShowDialog above blocks, the update check starts only after every
			// startup dialog has closed.
			StartUpdateCheck(false);
		}

		public void ShowSubscribeSuccessMessage()
		{
	    	string caption = "Thanks for Joining!";
	    	string messageBoxText = "We are sending you a confirmation email. Please be sure your mail filters will not block any replies from us.";
	    	MessageBoxButton button = MessageBoxButton.OK;
	    	MessageBoxImage icon = MessageBoxImage.Asterisk;
	    	MessageBox.Show(messageBoxText, caption, button, icon);
		}

		public void ShowSubscribeErrorMessage()
		{
	    	string caption = "Subscribe Error";
	    	string messageBoxText = "We are currently facing a problem in subscribing you to the email list. Please try again later.";
	    	MessageBoxButton button = MessageBoxButton.OK;
	    	MessageBoxImage icon = MessageBoxImage.Asterisk;
	    	MessageBox.Show(messageBoxText, caption, button, icon);
		}

		public void MakeDocumentDirty(bool recordUndo, bool coalesce, string source)
		{
			GeometryHelper.Log("makeDocumentDirty source:" + source);
			// Any new edit discards the redo history, so Redo cannot replay a branch that the edit
			// replaced.
			clipboardLayers.Clear();
			bool flag = false;
			if (!document.IsDraftCopy)
			{
				flag = true;
			}
			document.IsDraftCopy = true;
			// The title is refreshed only on the change from not-draft to draft, not on every
			// later edit.
			if (flag)
			{
				RefreshTitle();
			}
			if (recordUndo && document != null)
			{
				TimeSpan timeSpan = DateTime.Now.Subtract(this.lastChangeTime);
				// Coalescing measures from the last recorded snapshot, not the last edit, because
				// lastChangeTime is updated only here. For example, with coalesce set, edits at 0
				// ms, 1500 ms and 2600 ms record snapshots at 0 and 2600 only.
				if (!coalesce || timeSpan.TotalMilliseconds > 2000.0)
				{
					this.lastChangeTime = DateTime.Now;
					CollageState item = CaptureUndoState();
					selectedLayers.Add(item);
				}
			}
			GeometryHelper.Log("mdd Done undo current count = " + selectedLayers.Count);
			GeometryHelper.Log("mdd Done redo current count = " + clipboardLayers.Count);
			UpdateUndoRedoMenus();
		}

		/// <summary>
		/// Returns null when there is no document. The cache is copied into a new dictionary, so
		/// later additions to or removals from the document's cache do not change the snapshot, but
		/// the BitmapImage objects are shared.
		/// </summary>
		private CollageState CaptureUndoState()
		{
			if (document != null)
			{
				CollageState state = new CollageState();
				string text = document.ToJson(false);
				state.Key = text;
				Dictionary<string, BitmapImage> dictionary = new Dictionary<string, BitmapImage>();
				foreach (KeyValuePair<string, BitmapImage> keyValuePair in document.ImageCache)
				{
					dictionary.Add(keyValuePair.Key, keyValuePair.Value);
				}
				state.ImageCache = dictionary;
				state.Thumbnail = document.BackgroundImage;
				return state;
			}
			return null;
		}

		public void Undo()
		{
			if (selectedLayers.Count > 0)
			{
				// The current state is captured before the restore so that it can be pushed onto
				// the redo stack and Redo can return to it.
				CollageState item = CaptureUndoState();
				CollageState previousState = selectedLayers[selectedLayers.Count - 1];
				clipboardLayers.Add(item);
				selectedLayers.RemoveAt(selectedLayers.Count - 1);
				// The snapshot JSON must contain a "cs" entry naming the layout type, which
				// CreateCollageLayout uses to build the matching canvas before ReadSaveData fills
				// it.
				Dictionary<object, object> dictionary = JsonConvert.DeserializeObject<Dictionary<object, object>>(previousState.Key);
				string type = (string)dictionary["cs"];
				CollageCanvas canvas = CreateCollageLayout(type);
				canvas.OwnerWindow = this;
				canvas.ReadSaveData(dictionary);
				// The images and background come from the snapshot object, not from the JSON.
				canvas.ImageCache = previousState.ImageCache;
				canvas.BackgroundImage = previousState.Thumbnail;
				SetCollage(canvas);
				document.IsDraftCopy = true;
				RefreshTitle();
				GeometryHelper.Log("undoDone undo current count = " + selectedLayers.Count);
				GeometryHelper.Log("undoDone redo current count = " + clipboardLayers.Count);
			}
			else
			{
				// With nothing to undo, the only feedback is a system beep.
				SystemSounds.Beep.Play();
			}
			UpdateUndoRedoMenus();
		}

		public void Redo()
		{
			if (clipboardLayers.Count > 0)
			{
				// Mirrors Undo: the current state moves onto the undo stack before the redo
				// snapshot is restored.
				CollageState item = CaptureUndoState();
				CollageState nextState = clipboardLayers[clipboardLayers.Count - 1];
				selectedLayers.Add(item);
				clipboardLayers.RemoveAt(clipboardLayers.Count - 1);
				Dictionary<object, object> dictionary = JsonConvert.DeserializeObject<Dictionary<object, object>>(nextState.Key);
				string type = (string)dictionary["cs"];
				CollageCanvas canvas = CreateCollageLayout(type);
				canvas.OwnerWindow = this;
				canvas.ReadSaveData(dictionary);
				canvas.ImageCache = nextState.ImageCache;
				canvas.BackgroundImage = nextState.Thumbnail;
				SetCollage(canvas);
				document.IsDraftCopy = true;
				RefreshTitle();
				GeometryHelper.Log("redoDone undo current count = " + selectedLayers.Count);
				GeometryHelper.Log("redoDone redo current count = " + clipboardLayers.Count);
			}
			else
			{
				SystemSounds.Beep.Play();
			}
			UpdateUndoRedoMenus();
		}

		public void UpdateUndoRedoMenus()
		{
			// fileMenuItem is enabled exactly when undo history exists, and checkUpdatesMenuItem
			// exactly when redo history exists.
			fileMenuItem.IsEnabled = (selectedLayers.Count > 0);
			checkUpdatesMenuItem.IsEnabled = (clipboardLayers.Count > 0);
		}
	}
}
