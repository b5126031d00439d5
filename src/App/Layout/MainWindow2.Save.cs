/*
 * Renders the owner window's layout to an image file on a BackgroundWorker and reports the outcome
 * back to the window. RenderJob.RunRender runs on the worker. It picks either a paged JPEG save or
 * a single-bitmap encode, then packs the file type, preview flag, success flag and final path into
 * a dictionary that becomes the worker result. ChecksumState.OnWorkCompleted reads that dictionary
 * back by the same StringTable keys, so the key ids in both classes must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    public partial class MainWindow2
    {
        private sealed partial class ChecksumState
        {
            internal void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // Keys read here (19644 for the type, 19661 for success) must match the ones
                // RunRender writes.
                Dictionary<string, object> result = (Dictionary<string, object>)e.Result;
                string fileType = (string)result[StringTable.Get(19644)];
                bool succeeded = (bool)result[StringTable.Get(19661)];
                bool isDocumentType = fileType == StringTable.Get(11783);

                // Only the file type matched on the line above changes the status path and the
                // layout's modified flag; other types leave both untouched.
                if (isDocumentType)
                {
                    if (succeeded)
                    {
                        Owner.statusText = OutputPath;
                        Owner.layout.IsModified = ConstantTable.Get(26732) != 0;
                    }
                    else
                    {
                        Owner.layout.IsModified = ConstantTable.Get(26736) != 0;
                    }
                }

                if (succeeded)
                {
                    if (isDocumentType)
                    {
                        Owner.BeginStatusUpdate(StringTable.Get(31631));
                    }
                }
                else
                {
                    // A failure clears the status with null for every file type, but only the
                    // matched type also gets the message box.
                    Owner.BeginStatusUpdate(null);
                    if (isDocumentType)
                    {
                        MessageBox.Show(StringTable.Get(31642), StringTable.Get(31814),
                            (MessageBoxButton)ConstantTable.Get(26740),
                            (MessageBoxImage)ConstantTable.Get(26744));
                    }
                }

                // Runs on every completion, whatever the file type or outcome.
                Owner.ShowUpdateInfo();
            }
        }

        private sealed class RenderJob
        {
            public string OutputPath;
            public bool IsPreview;
            public double Scale;
            public BackgroundWorker Worker;
            public MainWindow2 Owner;

            /// <summary>
            /// Never rethrows: any failure is caught and still produces a result dictionary, so
            /// OnWorkCompleted always finds its keys.
            /// </summary>
            internal void RunRender(object sender, DoWorkEventArgs e)
            {
                string extension = Path.GetExtension(OutputPath).ToLower();
                string fileType = Owner.GetFileTypeLabel(OutputPath);
                bool isJpeg = fileType == StringTable.Get(10401);
                string jpegExtension = StringTable.Get(11901);

                // Appends the JPEG extension only when the type is JPEG, the current extension
                // differs from it, and its length is above the ConstantTable threshold; the
                // rewritten OutputPath is both the file written and the path reported.
                if (isJpeg && extension != jpegExtension && extension != null
                    && extension.Length > ConstantTable.Get(26748))
                {
                    OutputPath = OutputPath + jpegExtension;
                }

                Dictionary<string, object> result = new Dictionary<string, object>();
                result[StringTable.Get(19644)] = fileType;
                result[StringTable.Get(19684)] = IsPreview;

                // Starting value, replaced by whichever branch runs or by the catch.
                bool succeeded = ConstantTable.Get(26752) != 0;
                try
                {
                    // A JPEG whose width times height exceeds the ConstantTable limit is saved in
                    // pages through SaveJpegPages, using the layout's page size; anything else
                    // renders as one bitmap.
                    if (Owner.layout.Width * Owner.layout.Height > ConstantTable.Get(26756) && isJpeg)
                    {
                        succeeded = Owner.SaveJpegPages(Owner.layout.Width, Owner.layout.Height, Owner.layout.PageSize, OutputPath, Scale, Worker);
                    }
                    else
                    {
                        RenderTargetBitmap bitmap = Owner.RenderPage(Owner.layout.Width, Owner.layout.Height, Worker);
                        // Freezing makes the bitmap read-only, so it can be used off the thread
                        // that created it when the encoder takes it.
                        bitmap.Freeze();
                        BitmapEncoder encoder = Owner.CreateEncoder(bitmap, Scale, fileType, ConstantTable.Get(26760) != 0);
                        // The using block closes the stream even when Save throws, before the
                        // catch records the error.
                        using (FileStream stream = new FileStream(OutputPath, (FileMode)ConstantTable.Get(26764)))
                        {
                            encoder.Save(stream);
                        }
                        succeeded = ConstantTable.Get(26768) != 0;
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is stored in the owner's currentPath field.
                    Owner.currentPath = ex.Message;
                    succeeded = ConstantTable.Get(26772) != 0;
                }

                result[StringTable.Get(19661)] = succeeded;
                // Reports the possibly extended path, not the one the job was created with.
                result[StringTable.Get(19699)] = OutputPath;
                e.Result = result;
            }
        }
    }
}
