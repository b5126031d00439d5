/*
 * Checks for updates from a downloaded appcast, downloads and verifies a setup program, and
 * manages the window's title and status display. DownloadAppcastDataCompleted parses the appcast,
 * compares its version with the running assembly's version, and stores installerPath and
 * downloadPath in shared fields. StartSetupDownload then downloads from installerPath to a fixed
 * local file. DownloadSetupFileCompleted hashes that file, compares the hash with downloadPath and
 * enables the install button on a match, and RunSetupAndClose launches the same file. The other
 * methods update the title, the status label and the main grid's enabled state, and can start
 * background work.
 */
namespace App.Layout {
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Media.Effects;
	using System.Windows.Controls;
	using System.Xml;
	using System.Net;
	using System.IO;
	using System.Reflection;
	using System.Security;
	using System.Security.Cryptography;



	public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {

		//AppCast methods are below here.

		#region AppCast
		void DownloadAppcastDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// Any exception while parsing, such as a missing item root or a missing attribute, is
			// only logged; the failure message further down is then skipped even when
			// checkRequested is set.
			try
			{
				if (e.Cancelled == false)
				{
					if (e.Error == null) //no error
					{
						if (e.Result != null) //there is some data
						{
							// ASCII decoding turns any non-ASCII byte into '?', so the appcast is
							// expected to be plain ASCII.
							string appcastDataUnsplit=System.Text.Encoding.ASCII.GetString(e.Result);
							Logger.DebugOut("downloaded this:");
							Logger.DebugOut(appcastDataUnsplit);
							Logger.DebugOut("End");
							XmlDocument appcast = new XmlDocument();
							// With no resolver, LoadXml does not fetch external DTDs or entities
							// while parsing the downloaded text.
							appcast.XmlResolver = null;
							appcast.LoadXml(appcastDataUnsplit);
							// On a document this only matches the root element, and only if that
							// root is named item.
							XmlNode appcastTop = appcast.SelectSingleNode("item");
							XmlNamespaceManager appcastNamespaces = new XmlNamespaceManager(appcast.NameTable);
							// The prefix is registered with the URI declared in the document
							// itself, so the XPath query below works whatever URI the appcast
							// binds to sparkle.
							appcastNamespaces.AddNamespace("sparkle", appcastTop.GetNamespaceOfPrefix("sparkle"));
							XmlNode appcastItem = appcastTop.SelectSingleNode("sparkle:version", appcastNamespaces);
							string setupVersion = appcastItem.Attributes["sparkle:shortVersionString"].Value;
							Logger.DebugOut("We are looking for : " + setupVersion);
							// These two fields outlive this handler: StartSetupDownload reads
							// installerPath as the download URI, and DownloadSetupFileCompleted
							// compares downloadPath with the file's hash.
							installerPath = appcastItem.Attributes[StringTable.Get(9062)].Value;
							downloadPath = appcastItem.Attributes[StringTable.Get(9069)].Value;
							XmlNode toolTipNode = appcastTop.SelectSingleNode(StringTable.Get(9082));
							String toolTip = null;
							if (toolTipNode != null && toolTipNode.InnerText != null)
							{
								toolTip = toolTipNode.InnerText.Trim();
							}

							Version highestVersionNoBeta = new Version(setupVersion);
							Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
							ElapsedTimeSource.Stop();
							if (currentVersion.CompareTo(highestVersionNoBeta) < 0)
							{
								Logger.DebugOut("Build versions lower than current, triggering setup download");
								UpdateInfo setupDialog = new UpdateInfo(setupVersion, currentVersion.ToString(), toolTip);
								setupDialog.Owner = this;
								setupDialog.ShowDialog();
								return;
							}

							//We are up to date?!
							if (currentVersion.CompareTo(highestVersionNoBeta) == 0)
							{
								Logger.DebugOut("We think we are on the latest version");
								// checkRequested limits these message boxes to checks the user
								// asked for, so a check with no result stays silent.
								if (checkRequested)
								{
									string upToDateCaption = "No Updates Available";
									string upToDate = StringTable.Get(7309) + currentVersion.ToString() + StringTable.Get(9340);
									System.Windows.MessageBox.Show(upToDate, upToDateCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
								}
								return;
							}
							//Awe damn, you are too cool for us
							if (checkRequested)
							{
								string newerCaption = StringTable.Get(9427);
								string newer = StringTable.Get(7309) + currentVersion.ToString() + StringTable.Get(9490) + setupVersion;
								System.Windows.MessageBox.Show(newer, newerCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
							}
							return;
						}
					}
				}

				//get to this point, if we shouldn't keep trying
				if (checkRequested)
				{
					string noUpdates = "Server did not respond.  Try again later.";
					string noUpdatesCaption = "Update Check Failed";
					System.Windows.MessageBox.Show(noUpdatesCaption, noUpdates, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				}
			}
			catch (Exception exc)
			{
				Logger.DebugOut("Exception occurred during Download Appcast Data");
				Logger.DebugOut(exc.ToString());
			}

		}
		#endregion

		#region Download
		public void StartSetupDownload()
		{
			try
			{
				// Event handlers are attached before the download starts, so no progress or
				// completion event is missed.
				WebClient downloader = new WebClient();
				downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadSetupFileCompleted);
				downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadSetupProgressCallback);
				string pathToDownload = GetSetupFilePath();
				// From the UI thread, WebClient posts its events back to that thread, so they are
				// handled while the modal window below runs and downloadWindow is already
				// assigned.
				downloader.DownloadFileAsync(new Uri(installerPath), pathToDownload);
				downloadWindow = new DownloadWindow();
				downloadWindow.Owner = this;
				downloadWindow.ShowDialog();
			}
			catch (Exception exc)
			{
				Logger.DebugOut("Exception occurred in download setup");
				Logger.DebugOut(exc.ToString());
			}
		}

		void DownloadSetupProgressCallback(object sender, DownloadProgressChangedEventArgs e)
		{
			string[] sizes = { "KB", "MB", "GB", "TB" };
			double len = e.BytesReceived;
			int order = 0;
			// The loop divides by 1024 while a larger unit remains, stopping at the last entry;
			// for 5,000,000 it divides twice, to about 4.77 at index 2.
			while (len >= 1024 && order + 1 < sizes.Length)
			{
				order++;
				len = len / 1024;
			}
			string downloadedSize = String.Format("Downloaded {0} {1}", len, sizes[order]);
			downloadWindow.progressLabel.Content = StringTable.Get(9937) + downloadedSize + StringTable.Get(9982);
		}

		private string GetSetupFilePath()
		{
			string executablePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// The download, the hash check and RunSetupAndClose all use this same path, so
			// changing it here changes it for all three.
			string executabeFileName = Path.Combine(executablePath,@"Temp\TurboAssistSetup.exe") ;
			return executabeFileName;
		}


		void DownloadSetupFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			bool downLoadFailed = false;
			try
			{
				if (e.Cancelled == false)
				{
					if (e.Error == null) //no error
					{
						string pathToDownload = GetSetupFilePath();
						string sha1String = null;
						using (FileStream stream = File.OpenRead(pathToDownload))
						{
							SHA1Managed sha = new SHA1Managed();
							byte[] checkSum = sha.ComputeHash(stream);
							// BitConverter gives dash-separated uppercase pairs; removing the
							// dashes and lowercasing gives 40 lowercase hex characters.
							sha1String = BitConverter.ToString(checkSum).Replace("-", string.Empty);
							sha1String = sha1String.ToLower();
							Logger.DebugOut("SHA1 of downloaded file is : " + sha1String);
						}

						// Equals is case-sensitive, so the appcast value must be lowercase hex to
						// match.
						if (downloadPath.Equals(sha1String))
						{
							downloadWindow.installButton.IsEnabled = true;
							downloadWindow.progressLabel.Content = StringTable.Get(10068);
						}
						else
						{
							downLoadFailed = true;
						}
					}
					else
					{
						downLoadFailed = true;
					}
				}
				else
				{
					downLoadFailed = true;
				}
			}
			catch (Exception exc)
			{
				downLoadFailed = true;
				Logger.DebugOut("Exception during download Setup file completed");
				Logger.DebugOut(exc.ToString());
			}
			// Cancellation, a download error, a hash mismatch and an exception all end here and
			// leave the install button disabled.
			if (downLoadFailed)
			{
				downloadWindow.progressLabel.Content = "Open mailing list for update.";
			}
		}

		#endregion

		public void OnShutdown()
		{
		}

		public void RunSetupAndClose()
		{
			string pathToDownload = GetSetupFilePath();
			Process setupExe = Process.Start(pathToDownload);
			Application.Current.Shutdown();
		}

		private string GetStatusText()
		{
			if (statusText == null)
			{
				return "";
			}
			// Only the final path part is kept, so "C:\a\b.xml" gives "b.xml"; a null statusText
			// gives an empty string.
			return Path.GetFileName(statusText);
		}

		void ShowUpdateInfo()
		{
			// The suffix is appended only while layout.IsDirty is true.
			HelperTools.SetNewTitleIfChanged(this,"ZalvoLio" + " " + GetStatusText() + (layout.IsDirty ? StringTable.Get(10347) : ""));
		}

		void myDrawingView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
			Logger.DebugOut("zoomLevel =" + Logger.zoomLevel);
		}

		public void ShowStatus(string str)
		{
			contentLoaded=false;
			ProgressBar.Visibility = Visibility.Collapsed;

			if (str != null)
			{
				statusLabel.Content = str;
				statusLabel.Visibility = Visibility.Visible;
			}
			else
			{
				statusLabel.Visibility = Visibility.Collapsed;
			}
			// Nothing in this method enables the grid again.
			MainGrid.IsEnabled = false;
		}

		public void BeginStatusUpdate(string str)
		{
			contentLoaded =false;
			MainGrid.IsEnabled = false;
			ProgressBar.Visibility = Visibility.Collapsed;

			if (str != null)
			{
				statusLabel.Content = str;
				statusLabel.Visibility = Visibility.Visible;
			}
			else
			{
				statusLabel.Visibility = Visibility.Collapsed;
			}

			BackgroundWorker workCall = new BackgroundWorker();
			// The work runs off the UI thread, and OnLoadFinishedShowLabel is called once it
			// completes.
			workCall.DoWork += DoWorkHandlers.Instance.HandleDoWork;
			workCall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnLoadFinishedShowLabel);
			workCall.RunWorkerAsync();
		}

		public void ApplyWindowState(ExportPreset target, bool doTransition)
		{
			ExportPreset.EnsureDefaultPresets(target,doTransition);
			RefreshFormats();
		}


	}
}
