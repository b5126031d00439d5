using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Collage
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Writes the design file on a background worker, then, back on the UI thread, makes the
		/// file the document's path and clears the dirty flag, or reports the error.
		/// </summary>
		private sealed class SaveDesignState
		{
			public MainWindow Owner;
			public string FilePath;

			internal void DoSave(object sender, DoWorkEventArgs e)
			{
				File.WriteAllBytes(this.FilePath, this.Owner.BuildSaveData());
			}

			internal void OnSaveCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				if (e.Error == null)
				{
					this.Owner.cachedPath = this.FilePath;
					this.Owner.document.IsDraftCopy = false;
					this.Owner.HideProgress("Saved");
				}
				else
				{
					GeometryHelper.Log("Exception in save: " + e.Error);
					this.Owner.HideProgress(null);
					MessageBox.Show("An error occured while saving this collage, please save it to a different file location.\n\nError Detail For Support Team:\n\n" + e.Error.Message, "Save to different location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				this.Owner.RefreshTitle();
			}
		}

		/// <summary>
		/// Renders and encodes the collage on a background worker. A JPEG larger than one strip
		/// goes through WriteJpegFragments; anything else is rendered whole. The result is
		/// {saveSuccess, toPrint, filename}, which ExportToFile's completion handler reads.
		/// </summary>
		private sealed class ExportJob
		{
			public MainWindow Owner;
			public string FilePath;
			public bool ToPrint;
			/// <summary>
			/// The JPEG quality, a fraction from 0 to 1.
			/// </summary>
			public double Dpi;
			public BackgroundWorker Worker;

			internal void DoExport(object sender, DoWorkEventArgs e)
			{
				CollageCanvas document = this.Owner.document;
				string fileType = this.Owner.GetFileTypeName(this.FilePath);
				bool saveSuccess = false;
				this.Owner.pendingFileName = null;
				try
				{
					if (fileType.Equals("JPEG (.jpg)") && (long)document.Width * document.Height > 104857600)
					{
						saveSuccess = this.Owner.WriteJpegFragments(document.Width, document.Height, document.Resolution, this.FilePath, this.Dpi, this.Worker);
					}
					else
					{
						RenderTargetBitmap bitmap = this.Owner.RenderPage(document.Width, document.Height, this.Worker);
						bitmap.Freeze();
						BitmapEncoder encoder = this.Owner.CreateEncoder(bitmap, this.Dpi, fileType, true);
						using (FileStream stream = new FileStream(this.FilePath, FileMode.Create))
						{
							encoder.Save(stream);
						}
						saveSuccess = true;
					}
				}
				catch (Exception ex)
				{
					this.Owner.pendingFileName = ex.ToString();
				}
				Dictionary<string, object> result = new Dictionary<string, object>();
				result["saveSuccess"] = saveSuccess;
				result["toPrint"] = this.ToPrint;
				result["filename"] = this.FilePath;
				e.Result = result;
			}
		}

		private sealed partial class ImagePathLoadJob
		{
			/// <summary>
			/// Runs on the UI thread once every picture is loaded: drops the pictures that failed,
			/// reloads the background picture, lists the paths not found in a
			/// PicturesNotFoundWindow and shows the collage.
			/// </summary>
			internal void OnRenderCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				if (this.Entries.Count > 0)
				{
					this.Document.ApplyImageKeys(this.Entries);
					this.Document.IsDraftCopy = true;
				}
				if (this.Document.HasBackgroundImage && this.Document.BackgroundImageName != null)
				{
					this.Document.LoadBackgroundImage(this.Document.BackgroundImageName);
					if (this.Document.BackgroundImage == null)
					{
						this.FailedPaths.Add(this.Document.BackgroundImageName);
						this.Document.HasBackgroundImage = false;
						this.Document.BackgroundImageName = null;
						this.Document.IsDraftCopy = true;
					}
				}
				if (this.FailedPaths.Count > 0)
				{
					this.Owner.picturesNotFoundWindow = new PicturesNotFoundWindow();
					this.Owner.picturesNotFoundWindow.missingPathsTextBox.Text = string.Join(Environment.NewLine, this.FailedPaths);
					// Window_Loaded shows it when it runs later; once the window is up, it is
					// shown here.
					if (this.Owner.IsLoaded)
					{
						this.Owner.picturesNotFoundWindow.Owner = this.Owner;
						this.Owner.picturesNotFoundWindow.ShowDialog();
						this.Owner.hasPendingChanges = true;
					}
				}
				this.Owner.SetCollage(this.Document);
				this.Owner.cachedPath = this.FilePath;
				this.Owner.HideProgress("Opened Collage");
				this.Owner.RefreshTitle();
			}
		}
	}
}
